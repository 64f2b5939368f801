/*
 * Carries the settings for one log-clustering request as a settable record: a time window, search
 * text, limits, flags and read-only collections of index names and field paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Datadog.VisualStudio.Core.Models.Logs;

[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Cluster DTO must match JSON data")]
public record LogClustersRequest
{
    /// <summary>
    /// Nothing here checks that From comes before To.
    /// </summary>
    public DateTime To { get; set; }

    public DateTime From { get; set; }

    public string Search { get; set; }

    public int EventLimit { get; set; }

    public int SampleLimit { get; set; }

    public int NumTimeBuckets { get; set; }

    public bool ComputeGrokParser { get; set; }

    public bool IncludeWildcardSummaries { get; set; }

    public bool IgnoreDocumentsWithEmptyText { get; set; }

    public IReadOnlyCollection<string> Indexes { get; set; }

    public IReadOnlyCollection<string> ClusteringFieldPaths { get; set; }
}
