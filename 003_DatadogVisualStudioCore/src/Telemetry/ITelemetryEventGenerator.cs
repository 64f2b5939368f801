namespace Datadog.VisualStudio.Core.Telemetry;

public interface ITelemetryEventGenerator
{
    /// <summary>
    /// Gives the object whose JSON form is sent for the event.
    /// </summary>
    object Generate(ITelemetryContext context, ITelemetryEvent telemetry);
}
