/*
 * Builds a small container holding a Quartz job factory and the job scheduler, then checks the run
 * rules. RunOnceAsync fails before StartAsync, an interval job repeats, a run-once job runs once,
 * and a triggered job receives its data map. Both jobs write to one singleton ConcurrentQueue, so
 * the test can count runs made on the scheduler's threads.
 */
using System.Collections.Concurrent;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Scheduler.Impl;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace Datadog.VisualStudio.Core.Tests;

public class SchedulerTests
{
    [Fact]
    public async Task RunsScheduledJobOnItsIntervalAndRunOnceJobOnce()
    {
        var runs = new ConcurrentQueue<string>();
        // The jobs are registered as transient, so the container builds each one with the shared
        // queue injected.
        var services = new ServiceCollection()
            .AddSingleton(runs)
            .AddTransient<IntervalJob>()
            .AddTransient<OnceJob>()
            .AddSingleton<IJobFactory, JobFactory>()
            .AddSingleton<IJobScheduler, JobScheduler>()
            .BuildServiceProvider();
        var scheduler = services.GetRequiredService<IJobScheduler>();

        // Before StartAsync, RunOnceAsync throws JobSchedulerException, which is why the scheduler
        // is started only after this check.
        await Assert.ThrowsAsync<Exceptions.JobSchedulerException>(() => scheduler.RunOnceAsync<OnceJob>());
        await scheduler.StartAsync();
        await scheduler.ScheduleAsync<IntervalJob>(0, 1);
        await scheduler.RunOnceAsync<OnceJob>();
        await scheduler.TriggerJobAsync<OnceJob>(new Dictionary<string, object> { ["service"] = "svc" });
        // The wait ends at three or more interval runs plus exactly two other entries: one from
        // RunOnceAsync and one from the trigger.
        await InsightsFixture.WaitUntilAsync(() => runs.Count(run => run == nameof(IntervalJob)) >= 3 && runs.Count(run => run != nameof(IntervalJob)) == 2);

        Assert.True(scheduler.IsInitialized);
        Assert.True(runs.Count(run => run == nameof(IntervalJob)) >= 3);
        // Order() sorts the two entries so that the order in which the jobs finished cannot fail
        // the test.
        Assert.Equal([nameof(OnceJob), "svc"], runs.Where(run => run != nameof(IntervalJob)).Order());
    }

    private class IntervalJob(ConcurrentQueue<string> runs) : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            runs.Enqueue(nameof(IntervalJob));
            return Task.CompletedTask;
        }
    }

    private class OnceJob(ConcurrentQueue<string> runs) : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            // A triggered run records the "service" value from its merged data map, and a plain
            // run records the job's name, so the test can tell the two apart.
            runs.Enqueue(context.MergedJobDataMap.TryGetValue("service", out var service) ? (string)service : nameof(OnceJob));
            return Task.CompletedTask;
        }
    }
}
