using System.Threading.Tasks;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Restarts the static analyzer when it stopped answering.
/// </summary>
[DisallowConcurrentExecution]
public class StaticAnalyzerKeepAliveJob : IJob
{
    private readonly IStaticAnalysisManager manager;

    public StaticAnalyzerKeepAliveJob(IStaticAnalysisManager manager)
    {
        this.manager = manager;
    }

    public Task Execute(IJobExecutionContext context)
    {
        return manager.KeepAliveAsync();
    }
}
