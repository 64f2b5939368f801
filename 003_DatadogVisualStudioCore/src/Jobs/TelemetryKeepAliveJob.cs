using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Telemetry;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Keeps the telemetry session alive: updates the open views and sends what is pending.
/// </summary>
[DisallowConcurrentExecution]
public class TelemetryKeepAliveJob : IJob
{
    private readonly ITelemetryClient telemetry;

    public TelemetryKeepAliveJob(ITelemetryClient telemetry)
    {
        this.telemetry = telemetry;
    }

    public Task Execute(IJobExecutionContext context)
    {
        telemetry.KeepAlive();
        return Task.CompletedTask;
    }
}
