using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// This object represents a language's static analysis rules.
    /// </summary>
    public class StaticAnalysisLanguageRules
    {
        /// <summary>
        /// Gets the language enum for which <see cref="StaticAnalysisRule"/> is defined for.
        /// </summary>
        public LanguageEnumeration Language { get; internal set; }

        /// <summary>
        /// Gets the list of <see cref="StaticAnalysisRule"/>.
        /// </summary>
        public IList<StaticAnalysisRule> Rules { get; internal set; }
    }
}
