namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents a service definition attributes.
    /// </summary>
    public class ServiceDefinitionAttributes
    {
        /// <summary>
        /// Gets or sets the service definitions schema.
        /// </summary>
        public ServiceDefinitionSchema Schema { get; set; }

        /// <summary>
        /// Gets or sets the metadata about the service definition, like where it was fetched from, when it was last modified, and who it was originally ingested by.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("meta")]
        public ServiceDefinitionMetadata Metadata { get; set; }

        /// <summary>
        /// Gets a value indicating whether we should make an API request to PUT the definition in question.
        /// </summary>
        public bool IsSuggested { get; internal set; } = false;
    }
}
