namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// One environment, version and service triple inside a code-insights request. The builders
    /// always pass "*" as the version and may pass an empty service name.
    /// </summary>
    public class GetCodeInsightsRequestService
    {
        /// <summary>
        /// Parameter order is environment, version, service, not the order the properties are
        /// assigned in.
        /// </summary>
        public GetCodeInsightsRequestService(string environment, string version, string service)
        {
            Service = service;
            Version = version;
            Environment = environment;
        }

        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public string Service { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        public string Environment { get; set; }
    }
}
