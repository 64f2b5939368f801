/*
 * Pairs a ruleset identifier with its name, description and rules.
 */
namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    public class StaticAnalysisRuleset
    {
        public string Id { get; set; }

        public StaticAnalysisRulesetAttributes Attributes { get; set; }
    }
}
