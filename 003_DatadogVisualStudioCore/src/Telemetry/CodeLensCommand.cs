/*
 * Declares a TelemetryCommand subclass that adds no members of its own.
 */
namespace Datadog.VisualStudio.Core.Telemetry
{
    public class CodeLensCommand : TelemetryCommand
    {
    }
}
