/*
 * Holds one user action: its type and name, when it started, how long it took, and how many errors
 * were reported against it.
 */
namespace Datadog.VisualStudio.Core.Telemetry;

public sealed class TelemetryAction : TelemetryEvent
{
    public string Id { get; set; }

    public TelemetryActionType ActionType { get; set; }

    public string ActionName { get; set; }

    public DateTime StartTime { get; set; }

    public TimeSpan TimeSpent { get; set; }

    public int ErrorCount { get; set; }
}
