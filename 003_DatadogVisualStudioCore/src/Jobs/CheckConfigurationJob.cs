using System.Threading.Tasks;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Picks up changes to the solution's static analysis configuration.
/// </summary>
[DisallowConcurrentExecution]
public class CheckConfigurationJob : IJob
{
    private readonly IStaticAnalysisManager manager;

    public CheckConfigurationJob(IStaticAnalysisManager manager)
    {
        this.manager = manager;
    }

    public Task Execute(IJobExecutionContext context)
    {
        return manager.CheckConfigurationAsync();
    }
}
