/*
 * Describes one group of log events as a settable record with a rank, counts, a template, a time
 * span and tags, with no logic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// Only silences the IDE1006 naming-style analyzer rule for this record and has no effect at run
/// time.
/// </summary>
[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Cluster DTO must match JSON data")]
public record Cluster
{
    public uint Rank { get; set; }

    public ulong NumEvents { get; set; }

    public string Template { get; set; }

    public string Volume { get; set; }

    public string SearchQueryString { get; set; }

    public DateTime EarliestTimestamp { get; set; }

    public DateTime LatestTimestamp { get; set; }

    public Dictionary<string, string> Tags { get; set; }
}
