/*
 * Builds Quartz jobs through dependency injection and gives each job its own service scope. NewJob
 * creates the scope and records it against the job instance. ReturnJob later disposes the job and
 * then that same scope.
 */
using System;
using System.Collections.Concurrent;

using Microsoft.Extensions.DependencyInjection;

using Quartz;
using Quartz.Spi;

namespace Datadog.VisualStudio.Core.Scheduler.Impl
{
    public class JobFactory : IJobFactory
    {
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Keyed by job instance so ReturnJob can find the scope that the job was resolved from.
        /// </summary>
        private readonly ConcurrentDictionary<IJob, IServiceScope> serviceScopes;

        public JobFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;

            serviceScopes = new();
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var serviceScope = serviceProvider.CreateScope();

            // The job is resolved from the scope's provider, not the root one, so its scoped
            // dependencies live exactly as long as this scope.
            var job = (IJob)serviceScope.ServiceProvider.GetService(bundle.JobDetail.JobType);

            serviceScopes.TryAdd(job, serviceScope);

            return job;
        }

        public void ReturnJob(IJob job)
        {
            if (job is IDisposable disposable)
            {
                disposable.Dispose();
            }

            // The scope is disposed after the job. Jobs that have no recorded scope are skipped
            // here.
            if (serviceScopes.TryRemove(job, out var serviceScope))
            {
                serviceScope.Dispose();
            }
        }
    }
}
