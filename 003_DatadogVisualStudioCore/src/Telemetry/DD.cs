/*
 * Shared _dd payload for action and error events, holding format_version 2.
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Telemetry;
public class DD
{
    public static readonly DD Default = new DD();

    [JsonPropertyName("format_version")]
    public int FormatVersion { get; } = 2;
}
