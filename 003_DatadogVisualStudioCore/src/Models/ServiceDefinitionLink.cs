using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Contains information about a service definition link.
    /// </summary>
    public class ServiceDefinitionLink
    {
        /// <summary>
        /// Gets or sets the link's name.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the link's type.
        /// Acceptable Values: doc, repo, runbook, dashboard, or other.
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the name of the link's provider.
        /// Acceptable Values: github, gitlab, bitbucket, azure devops, google, slack, jira, zendesk, or other.
        /// </summary>
        [JsonPropertyName("provider")]
        public string Provider { get; set; }

        /// <summary>
        /// Gets or sets the link's URL.
        /// </summary>
        [JsonPropertyName("url")]
        public string Url { get; set; }
    }
}
