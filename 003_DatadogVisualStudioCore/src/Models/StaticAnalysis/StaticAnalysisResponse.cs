using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents the API response from the static analysis API.
    /// It contains a sequence of <see cref="StaticAnalysisResponse"/> and <see cref="Errors"/> describing
    /// occurred errors for the static analysis request.
    /// </summary>
    public class StaticAnalysisResponse
    {
        /// <summary>
        /// Gets or sets the list of the static analysis results.
        /// </summary>
        [JsonPropertyName("rule_responses")]
        public List<StaticAnalysisResult> Results { get; set; }

        /// <summary>
        /// Gets or sets list of errors occurred while processing the <see cref="StaticAnalysisRequest"/>.
        /// </summary>
        [JsonPropertyName("errors")]
        public List<string> Errors { get; set; }
    }
}
