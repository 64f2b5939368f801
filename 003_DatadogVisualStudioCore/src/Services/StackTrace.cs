/*
 * Holds the frame array read from a JSON "frames" property.
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Services;

public class StackTrace
{
    [JsonPropertyName("frames")]
    public StackTraceFrame[] Frames { get; set; }
}
