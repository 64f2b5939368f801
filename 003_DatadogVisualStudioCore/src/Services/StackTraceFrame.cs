using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// One line of a stack trace; the mapper sets CanGoToSource when its method is in the solution.
/// </summary>
public class StackTraceFrame
{
    [JsonPropertyName("text")]
    public string Text { get; set; }

    [JsonIgnore]
    public bool CanGoToSource { get; set; }
}
