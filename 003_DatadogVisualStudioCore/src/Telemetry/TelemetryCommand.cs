namespace Datadog.VisualStudio.Core.Telemetry;

/// <summary>
/// Base of the commands that telemetry names.
/// </summary>
public class TelemetryCommand
{
}
