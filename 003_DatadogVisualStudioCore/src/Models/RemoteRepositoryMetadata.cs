using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// This object represents a remote URL for a repository clone.
    /// </summary>
    public class RemoteRepositoryMetadata
    {
        /// <summary>
        /// Gets or sets the remote name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the push URL.
        /// </summary>
        [JsonPropertyName("push_url")]
        public string PushURL { get; set; }

        /// <summary>
        /// Gets or sets the fetch URL.
        /// </summary>
        [JsonPropertyName("fetch_url")]
        public string FetchURL { get; set; }
    }
}
