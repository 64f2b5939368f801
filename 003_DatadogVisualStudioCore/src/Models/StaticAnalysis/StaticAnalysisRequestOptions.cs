using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// This object contains static analysis request options.
    /// </summary>
    public class StaticAnalysisRequestOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to log messages or not.
        /// </summary>
        [JsonPropertyName("log_output")]
        public bool LogOutput { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to use tree sitter library to improve accuracy of rule violations or not.
        /// </summary>
        [JsonPropertyName("use_tree_sitter")]
        public bool UseTreeSitter { get; set; } = true;
    }
}
