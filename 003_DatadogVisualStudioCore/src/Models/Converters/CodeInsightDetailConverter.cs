/*
 * Converts a JSON string detail into display text by removing every bold "Stack Trace" heading and
 * the fenced code block after it, and returns null when nothing but whitespace remains. Writing
 * emits the string unchanged.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace Datadog.VisualStudio.Core.Models.Converters;

public class CodeInsightDetailConverter : JsonConverter<string>
{
    private const string stackTracePattern = @"\*\*Stack Trace\*\*:\s*\n\s*```\n(.*?)\n\s*```";
    /// <summary>
    /// Singleline lets the lazy group span newlines and stop at the first closing fence, so text
    /// between two trace blocks is kept.
    /// </summary>
    private static readonly Regex stackTraceRegex = new(stackTracePattern, RegexOptions.Compiled | RegexOptions.Singleline);

    public override bool HandleNull => false;

    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        string? detailText = reader.GetString();

        if (string.IsNullOrWhiteSpace(detailText))
        {
            return null;
        }

        detailText = stackTraceRegex.Replace(detailText, string.Empty);

        // A detail that held only a trace block becomes empty here and is returned as null.
        return string.IsNullOrWhiteSpace(detailText) ? null : detailText;
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) => writer.WriteStringValue(value);
}
