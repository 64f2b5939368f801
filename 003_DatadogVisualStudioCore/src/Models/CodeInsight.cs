using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// An insight read from the web API, attached to places in the code through its targets.
/// </summary>
public record CodeInsight
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("attributes")]
    public CodeInsightAttributes Attributes { get; set; }

    public bool HasTargets => Attributes?.Targets?.Count > 0;

    [JsonIgnore]
    public bool IsDismissed { get; set; }

    [JsonIgnore]
    public bool IsSelected { get; set; }

    [JsonIgnore]
    public bool Initializing { get; set; }

    [JsonIgnore]
    public bool Initialized { get; set; }

    /// <summary>
    /// Search results come without their details; reading the insight by id fills them in.
    /// </summary>
    [JsonIgnore]
    public bool IsPartial => string.IsNullOrEmpty(Attributes?.Description);

    [JsonIgnore]
    public CodeInsightVisibility Visibility { get; set; } = CodeInsightVisibility.Default;

    /// <summary>
    /// True when the list holds the flag of this insight's dismissal, kind or priority.
    /// </summary>
    public bool IsExcluded(CodeInsightsExclusionList exclusions)
    {
        var kind = Attributes?.Kind switch
        {
            "error_tracking" => CodeInsightsExclusionList.ErrorTracking,
            "flaky_test" => CodeInsightsExclusionList.FlakyTests,
            "vulnerability" => CodeInsightsExclusionList.Vulnerability,
            "code_vulnerability" => CodeInsightsExclusionList.CodeVulnerability,
            "library_vulnerability" => CodeInsightsExclusionList.LibraryVulnerability,
            _ => CodeInsightsExclusionList.None,
        };
        var priority = Attributes?.Priority switch
        {
            CodeInsightPriority.High or CodeInsightPriority.Critical => CodeInsightsExclusionList.HighPriority,
            CodeInsightPriority.Medium => CodeInsightsExclusionList.MediumPriority,
            CodeInsightPriority.Low => CodeInsightsExclusionList.LowPriority,
            _ => CodeInsightsExclusionList.None,
        };

        return (IsDismissed && exclusions.HasFlag(CodeInsightsExclusionList.Dismissed)) ||
               (kind != CodeInsightsExclusionList.None && exclusions.HasFlag(kind)) ||
               (priority != CodeInsightsExclusionList.None && exclusions.HasFlag(priority));
    }
}
