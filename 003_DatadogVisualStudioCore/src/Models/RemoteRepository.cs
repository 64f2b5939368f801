using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents a repository in the response attributes.
    /// </summary>
    public class RemoteRepository
    {
        /// <summary>
        /// Gets or sets the id that identifies a repository this URL maps to.
        /// </summary>
        [JsonPropertyName("repository_id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets repository URL representing the repository id.
        /// </summary>
        [JsonPropertyName("repository_url")]
        public string Url { get; set; }
    }
}
