using System;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents a service definition metadata.
    /// </summary>
    public class ServiceDefinitionMetadata
    {
        /// <summary>
        /// Gets or sets the time of last modification for this service definition.
        /// </summary>
        [JsonPropertyName("last-modified-time")]
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets the original source where the service definition is ingested from.
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        /// Gets or sets the source of file used when ingesting the service definition.
        /// </summary>
        [JsonPropertyName("ingestion-source")]
        public string IngestionSource { get; set; }
    }
}
