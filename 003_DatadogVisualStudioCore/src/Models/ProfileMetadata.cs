/*
 * Holds one profile's start and end, language family, service and tags, bound to camelCase JSON
 * names through JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    public class ProfileMetadata
    {
        [JsonPropertyName("profileStart")]
        public string? ProfileStart { get; set; }

        [JsonPropertyName("profileEnd")]
        public string? ProfileEnd { get; set; }

        [JsonPropertyName("family")]
        public string? Family { get; set; }

        [JsonPropertyName("service")]
        public string? Service { get; set; }

        /// <summary>
        /// Tags stays null when the JSON has no "tags" member.
        /// </summary>
        [JsonPropertyName("tags")]
        public string[]? Tags { get; set; }
    }
}
