using System.Threading.Tasks;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Keeps the static analyzer process running while Visual Studio runs.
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
