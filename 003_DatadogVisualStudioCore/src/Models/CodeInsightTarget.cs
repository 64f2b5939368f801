/*
 * Holds one code-insight target read from JSON: a source line and file, with commit, branch,
 * version, repository and stack trace. It adds derived values for navigation and ordering, and
 * raises a change notification when CanGoToTarget is set.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.Models;

public record CodeInsightTarget: INotifyPropertyChanged
{
    [JsonPropertyName("line")] 
    public int? Line { get; set; }
    /// <summary>
    /// Converts the one-based JSON line to zero-based, e.g. 12 becomes 11, and null stays null.
    /// </summary>
    public int? ZeroBasedLineNumber => Line is null ? null : Line - 1;

    public string Tag { get; set; }

    public string Member { get; set; }

    public string Family { get; set; }

    public string Service { get; set; }

    public string Environment { get; set; }

    /// <summary>
    /// Gives 0 when FilePath is set and 1 when it is null or empty, so ascending sorts put targets
    /// with a file first.
    /// </summary>
    public int Order => string.IsNullOrEmpty(FilePath) ? 1 : 0;

    /// <summary>
    /// Checks Location's file path, not FilePath, and also needs Line to be set.
    /// </summary>
    public bool HasLocation => !string.IsNullOrEmpty(Location?.FilePath) && Line != null;

    public SourceLocation Location { get; set; }

    [JsonPropertyName("file")]
    public string FilePath { get; set; }

    [JsonPropertyName("commit_sha")]
    public string Commit { get; set; }

    [JsonPropertyName("service_version")]
    public string Version { get; set; }

    [JsonPropertyName("remote_branch_name")]
    public string Branch { get; set; }

    [JsonPropertyName("stack_trace")]
    public StackTrace StackTrace { get; set; }

    [JsonPropertyName("repository_url")]
    public string RepositoryURL { get; set; }

    [JsonPropertyName("repository_name")]
    public string RepositoryName { get; set; }

    private bool canGoToTarget;

    public bool CanGoToTarget
    {
        get => canGoToTarget;
        // Notifies on every assignment, even when the value is unchanged.
        set
        {
            canGoToTarget = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanGoToTarget)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
