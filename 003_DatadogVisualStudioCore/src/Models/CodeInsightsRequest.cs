/*
 * Mutable filter model: a From–To time window plus optional sets of kinds, priorities, categories,
 * services and repositories.
 */
using System;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models;

public class CodeInsightsRequest
{
    /// <summary>
    /// Only code in this assembly can assign Id; outside callers can only read it.
    /// </summary>
    public string Id { get; internal set; }

    public DateTime To { get; set; }

    public DateTime From { get; set; }

    public IEnumerable<string> Kinds { get; set; }

    public IEnumerable<string> Priorities { get; set; }

    public IEnumerable<string> Categories { get; set; }

    public IEnumerable<InsightsRequestService> Services { get; set; }

    public IEnumerable<RepositoryMetadata> Repositories { get; set; }
}
