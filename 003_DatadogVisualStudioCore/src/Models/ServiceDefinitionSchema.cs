using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Contains information about service definition schema version, service and team it belongs to.
    /// </summary>
    public class ServiceDefinitionSchema
    {
        /// <summary>
        /// Gets or sets the service name.
        /// </summary>
        [JsonPropertyName("dd-service")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the team who owns the service.
        /// </summary>
        [JsonPropertyName("dd-team")]
        public string Team { get; set; }

        /// <summary>
        /// Gets or sets the version of the schema used.
        /// </summary>
        [JsonPropertyName("schema-version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets links to relevant resources associated with the service.
        /// </summary>
        [JsonPropertyName("links")]
        public List<ServiceDefinitionLink> Links { get; set; }
    }
}
