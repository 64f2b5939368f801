/*
 * Holds the totals and limits reported for one clustering run along with its list of clusters, as
 * a plain settable record.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Datadog.VisualStudio.Core.Models.Logs;

[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Cluster DTO must match JSON data")]
public record LogClustersResult
{
    public ulong NumEvents { get; set; }

    public uint NumClusters { get; set; }

    public uint SampleLimit { get; set; }

    public uint EventLimit { get; set; }

    public ulong NumClusteredEvents { get; set; }

    /// <summary>
    /// This stays null unless it is set.
    /// </summary>
    public List<Cluster> Clusters { get; set; }
}
