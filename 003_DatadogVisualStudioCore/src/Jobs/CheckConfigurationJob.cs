using System.Threading.Tasks;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Reloads the static analysis rules when the configuration file changed.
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
