/*
 * Holds a ruleset's descriptive text and its rules. The short description is read from
 * "short_description".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    public class StaticAnalysisRulesetAttributes
    {
        public string Name { get; set; }

        public string Description { get; set; }

        [JsonPropertyName("short_description")]
        public string ShortDescription { get; set; }

        public List<StaticAnalysisRule> Rules { get; set; }
    }
}
