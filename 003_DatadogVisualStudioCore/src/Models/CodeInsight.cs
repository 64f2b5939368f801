using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// An insight read from the web API, attached to places in the code through its targets.
/// </summary>
public record CodeInsight : INotifyPropertyChanged
{
    /// <summary>
    /// The subscribers are kept outside the record's fields, so its equality compares the same members as before.
    /// </summary>
    private static readonly ConditionalWeakTable<CodeInsight, StrongBox<PropertyChangedEventHandler>> Subscribers = new();

    private CodeInsightAttributes attributes;

    private bool isDismissed;

    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("attributes")]
    public CodeInsightAttributes Attributes
    {
        get => attributes;
        // Raises PropertyChanged on every set, even when the value is unchanged.
        set
        {
            attributes = value;
            OnPropertyChanged(nameof(Attributes));
        }
    }

    public bool HasTargets => Attributes?.Targets?.Count > 0;

    [JsonIgnore]
    public bool IsDismissed
    {
        get => isDismissed;
        set
        {
            isDismissed = value;
            OnPropertyChanged(nameof(IsDismissed));
        }
    }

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

    public event PropertyChangedEventHandler PropertyChanged
    {
        add => Subscribers.GetOrCreateValue(this).Value += value;
        remove => Subscribers.GetOrCreateValue(this).Value -= value;
    }

    private void OnPropertyChanged(string propertyName)
    {
        if (Subscribers.TryGetValue(this, out var subscribers))
        {
            subscribers.Value?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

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
