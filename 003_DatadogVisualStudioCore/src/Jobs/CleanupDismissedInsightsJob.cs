/*
 * A Quartz job that awaits IDismissedInsightsService.CleanupAsync. DisallowConcurrentExecution
 * keeps Quartz from starting this job definition again while a run is still in progress.
 */
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Services;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Removes stored dismissals of code insights.
/// </summary>
[DisallowConcurrentExecution]
public class CleanupDismissedInsightsJob : IJob
{
    private readonly IDismissedInsightsService dismissedInsights;

    public CleanupDismissedInsightsJob(IDismissedInsightsService dismissedInsights)
    {
        this.dismissedInsights = dismissedInsights;
    }

    public Task Execute(IJobExecutionContext context)
    {
        return dismissedInsights.CleanupAsync();
    }
}
