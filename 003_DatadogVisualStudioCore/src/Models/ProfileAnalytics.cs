/*
 * Shapes a profile analytics entry for System.Text.Json: an id, plus attributes holding the
 * service, family and version keys and a numeric count result.
 */
using System;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    public record ProfileAnalytics
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("attributes")]
        public ProfileAnalyticsAttributes? Attributes { get; set; }
    }

    public record ProfileAnalyticsAttributes
    {
        [JsonPropertyName("keys")]
        public ProfileAnalyticsAttributesKeys? Keys { get; set; }

        [JsonPropertyName("results")]
        public ProfileAnalyticsAttributesResults? Results { get; set; }
    }

    public record ProfileAnalyticsAttributesKeys
    {
        [JsonPropertyName("service")]
        public string? Service { get; set; }

        [JsonPropertyName("family")]
        public string? Family { get; set; }

        [JsonPropertyName("version")]
        public string? Version { get; set; }
    }

    public record ProfileAnalyticsAttributesResults
    {
        /// <summary>
        /// Count is a double, so a JSON number with a fraction deserializes with its fractional
        /// part kept.
        /// </summary>
        [JsonPropertyName("count")]
        public double Count { get; set; }
    }
}
