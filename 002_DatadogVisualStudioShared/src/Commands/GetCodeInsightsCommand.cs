/*
 * Triggers the background code insights job through the job scheduler and wraps the attempt in a
 * telemetry action. The manager is asked first whether insights can be fetched. When it says no,
 * no job is triggered, but the action still ends as a success. Any failure from the check or the
 * trigger is recorded on the action and logged, and it is not rethrown.
 */
using System;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandGetList, PackageIds.GetCodeInsightsCommand, Inject = true)]
internal class GetCodeInsightsCommand : BaseDICommand
{
    /// <summary>
    /// The telemetry error and the log entry both use this text, so they match.
    /// </summary>
    private const string errorMessage = "Failed to trigger code insights job.";
    private readonly ILogger<GetCodeInsightsCommand> logger;
    private readonly IJobScheduler scheduler;
    private readonly ITelemetryClient telemetry;
    private readonly ICodeInsightsManager codeInsightsManager;

    public GetCodeInsightsCommand(DIToolkitPackage package, ILogger<GetCodeInsightsCommand> logger, IJobScheduler scheduler, ICodeInsightsManager codeInsightsManager, ITelemetryClient telemetry)
        : base(package)
    {
        this.logger = logger;
        this.scheduler = scheduler;
        this.telemetry = telemetry;
        this.codeInsightsManager = codeInsightsManager;
    }

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        // The action handle has to be ended by exactly one of StopAction or StopActionWithError,
        // and each path below ends it once.
        var action = telemetry.StartAction("GetCodeInsights", "Background");

        try
        {
            if (codeInsightsManager.CanGetCodeInsights)
            {
                await scheduler.TriggerJobAsync<GetCodeInsightsJob>();
            }

            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, errorMessage, ex);
            logger.LogError(ex, errorMessage);
        }
    }
}
