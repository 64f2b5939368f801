using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents remote repositories information
    /// wrapped by
    /// {
    ///     "data": {
    ///         "type": "repository_mapping",
    ///         "attributes": { "repository_urls": [ "git@github.com:example-org/sample-service.git", "git@github.com:example-org/hello-world.git"]}
    ///     }
    /// }
    /// </summary>
    public class RemoteRepositoriesRequestAttributes
    {
        /// <summary>
        /// Gets or sets the list of repository URLs to search for.
        /// </summary>
        [JsonPropertyName("repository_urls")]
        public IList<string> URLs { get; set; }
    }
}
