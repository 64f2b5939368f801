using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Contains information about a rulesets request.
    /// </summary>
    public class AddRulesetsRequest
    {
        /// <summary>
        /// Gets or sets the list of ruleset identifiers.
        /// </summary>
        public IList<string> Rulesets { get; set; }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public string Configuration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the configuration is encoded or not.
        /// </summary>
        public bool Encoded { get; set; }
    }
}
