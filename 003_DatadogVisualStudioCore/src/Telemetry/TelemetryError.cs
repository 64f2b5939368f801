namespace Datadog.VisualStudio.Core.Telemetry;

public sealed class TelemetryError : TelemetryEvent
{
    public DateTime Time { get; set; }

    public bool IsCrash { get; set; }

    public TelemetryErrorSource Source { get; set; }

    public string ErrorMessage { get; set; }

    public Exception Exception { get; set; }

    /// <summary>
    /// The action the error stopped, if any.
    /// </summary>
    public string ActionId { get; set; }
}
