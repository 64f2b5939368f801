/*
 * Describes one static analysis rule. System.Text.Json fills the fields, and three of them take
 * snake_case JSON names that differ from the property names. Nullable checks are disabled, so any
 * field may be left null.
 */
using System.Text.Json.Serialization;

#nullable disable

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    public class StaticAnalysisRule
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        [JsonPropertyName("language")]
        public string LanguageName { get; set; }

        /// <summary>
        /// Read from the JSON key "documentation_url".
        /// </summary>
        [JsonPropertyName("documentation_url")]
        public string HelpLink { get; set; }

        public string Type { get; set; }

        [JsonPropertyName("tree_sitter_query")]
        public string TreeSitterQuery { get; set; }

        /// <summary>
        /// Stays null unless the payload sets it.
        /// </summary>
        public string Checksum { get; set; } = null;

        public string Severity { get; set; }

        public string Category { get; set; }
    }
}
