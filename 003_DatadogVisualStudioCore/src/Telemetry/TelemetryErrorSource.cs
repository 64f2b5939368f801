/*
 * Where a reported telemetry error came from, with one value per error.
 */
namespace Datadog.VisualStudio.Core.Telemetry;

public enum TelemetryErrorSource
{
    Source,
    Network,
    Logger,
}
