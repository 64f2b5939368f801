namespace Datadog.VisualStudio.Core.Models.StaticAnalysis
{
    /// <summary>
    /// Represents a suppress rule request.
    /// </summary>
    public class SuppressRuleRequest
    {
        /// <summary>
        /// Gets or sets the rule unique identifier.
        /// </summary>
        public string Rule { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the request is encoded.
        /// </summary>
        public bool Encoded { get; set; }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        public string Configuration { get; set; }
    }
}
