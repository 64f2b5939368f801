using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// This object represents the repository metadata.
    /// </summary>
    public class RepositoryMetadata
    {
        /// <summary>
        /// Gets or sets list of repository Remotes.
        /// </summary>
        public List<RemoteRepositoryMetadata> Remotes { get; set; }

        /// <summary>
        /// Gets or sets the currently checked out branch.
        /// </summary>
        [JsonPropertyName("head_branch")]
        public string HeadBranch { get; set; }

        /// <summary>
        /// Gets or sets the head commit sha.
        /// </summary>
        [JsonPropertyName("head_commit_sha")]
        public string HeadCommitSha { get; set; }

        /// <summary>
        /// Gets or sets the name of the upstream branch.
        /// </summary>
        [JsonPropertyName("head_upstream_branch")]
        public string HeadUpstreamBranch { get; set; }

        /// <summary>
        /// Gets or sets list of opened folders.
        /// </summary>
        [JsonPropertyName("workspace_roots")]
        public IReadOnlyCollection<string> WorkspaceRoots { get; set; }

        /// <summary>
        /// Gets or sets the repository path.
        /// </summary>
        [JsonIgnore]
        public string Path { get; set; }
    }
}
