using System.Threading.Tasks;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Triggers when the service should check for updates from the Datadog backend.
/// </summary>
[DisallowConcurrentExecution]
public class CheckForUpdatesJob : IJob
{
    private readonly IStaticAnalysisManager manager;

    public CheckForUpdatesJob(IStaticAnalysisManager manager)
    {
        this.manager = manager;
    }

    /// <summary>
    /// The returned task is the job's work, so DisallowConcurrentExecution keeps a new check from
    /// starting before the last one finishes.
    /// </summary>
    public Task Execute(IJobExecutionContext context)
    {
        return manager.CheckForUpdatesAsync();
    }
}
