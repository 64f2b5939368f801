using Humanizer;

namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The clusters that match one log statement, with the estimate of each cluster's volume.
/// </summary>
public class SimilarClusters
{
    private readonly Func<ulong, (double, double)> matchCount;

    public SimilarClusters(List<Cluster> clusters, Func<ulong, (double, double)> matchCount, Timeframe timeframe)
    {
        Clusters = clusters;
        Timeframe = timeframe;
        this.matchCount = matchCount;
    }

    public IReadOnlyCollection<Cluster> Clusters { get; }

    public Timeframe Timeframe { get; }

    /// <summary>
    /// The estimated number of events, e.g. "~1.2k", or "&lt;10" when it rounds below its step.
    /// </summary>
    public string GetVolumeDisplayString(Cluster cluster)
    {
        var (count, step) = matchCount(cluster.NumEvents);

        return count < step ? $"<{step.ToMetric(decimals: 1)}" : $"~{count.ToMetric(decimals: 1)}";
    }
}
