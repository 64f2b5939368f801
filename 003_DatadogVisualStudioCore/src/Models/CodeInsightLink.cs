/*
 * A link attached to a code insight, read from JSON "url".
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models;

public record CodeInsightLink
{
    [JsonPropertyName("url")]
    public string URL { get; set; }
}
