namespace Datadog.VisualStudio.Core.Telemetry;

/// <summary>
/// An event the telemetry client queues for sending.
/// </summary>
public interface ITelemetryEvent
{
}
