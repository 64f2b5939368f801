/*
 * Carries the list of default ruleset identifiers, as plain strings.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    public class DefaultRulesetsAttributes
    {
        public List<string> Rulesets { get; set; }
    }
}
