/*
 * The attributes object of a code insight from the web API. As a record, it compares by value over
 * these properties, and the lists compare by reference.
 */
using System.Text.Json.Serialization;
using Datadog.VisualStudio.Core.Models.Converters;

namespace Datadog.VisualStudio.Core.Models;

public record CodeInsightAttributes
{
    public string Name { get; set; }

    public string Kind { get; set; }

    /// <summary>
    /// The description is read through a custom converter, not as a plain JSON string.
    /// </summary>
    [JsonConverter(typeof(CodeInsightDetailConverter))]
    public string Description { get; set; }

    /// <summary>
    /// Priority is read from its name as a JSON string, and an unknown name makes deserialization
    /// throw.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public CodeInsightPriority Priority { get; set; }

    public DateTime Timestamp { get; set; }

    public DateTime FirstSeen { get; set; }

    public DateTime LastSeen { get; set; }

    /// <summary>
    /// Set by the manager to the environment the insight was read for.
    /// </summary>
    public string EnvironmentSlug { get; set; }

    public List<CodeInsightTarget> Targets { get; set; }

    public List<CodeInsightLink> Links { get; set; }
}
