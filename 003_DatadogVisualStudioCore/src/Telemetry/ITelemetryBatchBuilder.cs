namespace Datadog.VisualStudio.Core.Telemetry;

public interface ITelemetryBatchBuilder
{
    bool IsEmpty();

    void Reset();

    /// <summary>
    /// False when the item does not fit in the batch.
    /// </summary>
    bool AddItem(byte[] item);

    byte[] Build();
}
