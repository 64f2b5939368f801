using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents the result of a static analysis.
    /// It is a part of the <see cref="StaticAnalysisResponse"/>.
    /// </summary>
    public class StaticAnalysisResult
    {
        /// <summary>
        /// Gets or sets the rule identifier.
        /// </summary>
        [JsonPropertyName("identifier")]
        public string RuleId { get; set; }

        /// <summary>
        /// Gets or sets the list of rule violations.
        /// </summary>
        [JsonPropertyName("violations")]
        public List<StaticAnalysisViolation> Violations { get; set; }
    }
}
