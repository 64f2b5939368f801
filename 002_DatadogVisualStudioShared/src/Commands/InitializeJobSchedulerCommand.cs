/*
 * Starts the background job scheduler and then registers the extension's jobs in a fixed order,
 * all inside one try block. StartAsync runs first. It is followed by a one-off status bar job,
 * four recurring jobs and two one-off jobs that take an argument. If any call throws, the error is
 * logged and the remaining registrations are skipped.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Scheduler;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.InitializeJobSchedulerCommand)]
    internal class InitializeJobSchedulerCommand : BaseDICommand
    {
        private readonly ILogger logger;
        private readonly IJobScheduler jobScheduler;

        public InitializeJobSchedulerCommand(DIToolkitPackage package, ILogger logger, IJobScheduler jobScheduler)
            : base(package)
        {
            this.logger = logger;
            this.jobScheduler = jobScheduler;
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            try
            {
                await jobScheduler.StartAsync();
                await jobScheduler.RunOnceAsync<StatusBarJob>();
                // Both numbers are passed to ScheduleAsync unchanged. For comparison,
                // GetCodeInsightsJob below uses 600, which is sixty times the 10 given to
                // CheckConfigurationJob.
                await jobScheduler.ScheduleAsync<TelemetryKeepAliveJob>(30, 30);
                await jobScheduler.ScheduleAsync<StaticAnalyzerKeepAliveJob>(30, 30);
                await jobScheduler.ScheduleAsync<CheckConfigurationJob>(10, 10);
                await jobScheduler.ScheduleAsync<GetCodeInsightsJob>(600, 600);
                // These two jobs are run once with an argument of 120, unlike StatusBarJob above,
                // which is run with no argument.
                await jobScheduler.RunOnceAsync<CheckForUpdatesJob>(120);
                await jobScheduler.RunOnceAsync<CleanupDismissedInsightsJob>(120);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to initialize job scheduler.");
            }
        }
    }
}
