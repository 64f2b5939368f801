namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The log clusters last fetched for the session's timeframe.
/// </summary>
public class LogsData : IDisposable
{
    public Timeframe Timeframe { get; set; }

    public List<Cluster> Clusters { get; set; }

    public ulong NumEvents { get; set; }

    public ulong NumClusteredEvents { get; set; }

    public uint EventLimit { get; set; }

    public uint SampleLimit { get; set; }

    public void Dispose()
    {
        Clusters = null;
    }
}
