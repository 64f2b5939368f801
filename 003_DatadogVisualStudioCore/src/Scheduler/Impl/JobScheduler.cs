/*
 * StartAsync must run first. It builds and starts a Quartz scheduler and attaches the injected job
 * factory. Until then, or after that scheduler shuts down, every scheduling method throws
 * JobSchedulerException. The public methods differ only in the trigger they build, and each passes
 * that trigger to ScheduleJobAsync. ScheduleJobAsync stores the job under its type's full name and
 * attaches the trigger to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Exceptions;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Datadog.VisualStudio.Core.Scheduler.Impl
{
    /// <summary>
    /// Runs the jobs on a Quartz scheduler of its own; the job factory resolves each run of a job
    /// from a DI scope. Each job type is one Quartz job, so a job marked
    /// DisallowConcurrentExecution never overlaps itself, however it was started.
    /// </summary>
    public class JobScheduler : IJobScheduler
    {
        private readonly IJobFactory jobFactory;
        private IScheduler scheduler;

        public JobScheduler(IJobFactory jobFactory)
        {
            this.jobFactory = jobFactory;
        }

        public bool IsInitialized => scheduler is { IsStarted: true, IsShutdown: false };

        public async Task StartAsync()
        {
            // The GUID gives each call a name no other scheduler in StdSchedulerFactory's shared
            // repository holds. GetScheduler therefore creates a new scheduler rather than
            // returning an existing one with the same name.
            var properties = new NameValueCollection { { "quartz.scheduler.instanceName", $"{nameof(JobScheduler)}-{Guid.NewGuid()}" } };
            scheduler = await new StdSchedulerFactory(properties).GetScheduler();
            // Set before Start, so even the first firing creates its job through the injected
            // factory.
            scheduler.JobFactory = jobFactory;
            await scheduler.Start();
        }

        public Task RunOnceAsync<T>() where T : IJob
        {
            return ScheduleJobAsync<T>(TriggerBuilder.Create().StartNow());
        }

        public Task RunOnceAsync<T>(int delayInSeconds) where T : IJob
        {
            return ScheduleJobAsync<T>(TriggerBuilder.Create().StartAt(DateTimeOffset.UtcNow.AddSeconds(delayInSeconds)));
        }

        public Task ScheduleAsync<T>(int delayInSeconds, int intervalInSeconds) where T : IJob
        {
            return ScheduleJobAsync<T>(TriggerBuilder.Create()
                .StartAt(DateTimeOffset.UtcNow.AddSeconds(delayInSeconds))
                .WithSimpleSchedule(schedule => schedule.WithIntervalInSeconds(intervalInSeconds).RepeatForever()));
        }

        public Task TriggerJobAsync<T>(IDictionary<string, object> data = null) where T : IJob
        {
            var trigger = TriggerBuilder.Create().StartNow();
            // With null data, the trigger carries no job data map at all.
            return ScheduleJobAsync<T>(data == null ? trigger : trigger.UsingJobData(new JobDataMap(data)));
        }

        private async Task ScheduleJobAsync<T>(TriggerBuilder trigger) where T : IJob
        {
            if (!IsInitialized)
            {
                throw new JobSchedulerException($"Cannot schedule {typeof(T).Name}: the job scheduler is not started.");
            }

            var jobKey = new JobKey(typeof(T).FullName);
            // StoreDurably lets the job stay stored with no trigger, which AddJob requires.
            // replace: true overwrites any job with the same key, so repeated calls for one type
            // reuse a single job definition.
            await scheduler.AddJob(JobBuilder.Create<T>().WithIdentity(jobKey).StoreDurably().Build(), replace: true);
            await scheduler.ScheduleJob(trigger.ForJob(jobKey).Build());
        }
    }
}
