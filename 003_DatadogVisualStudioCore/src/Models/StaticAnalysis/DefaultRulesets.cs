/*
 * Holds the attributes of a default rulesets reply.
 */
namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    public class DefaultRulesets
    {
        public DefaultRulesetsAttributes Attributes { get; set; }
    }
}
