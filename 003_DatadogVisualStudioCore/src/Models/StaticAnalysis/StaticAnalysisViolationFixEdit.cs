/*
 * One edit of a fix: a range from Start to End, its Content, and a kind serialized under the JSON
 * name edit_type.
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public record StaticAnalysisViolationFixEdit
{
    public StaticAnalysisPosition Start { get; set; }

    public StaticAnalysisPosition End { get; set; }

    public string Content { get; set; }

    [JsonPropertyName("edit_type")]
    public string EditType { get; set; }
}
