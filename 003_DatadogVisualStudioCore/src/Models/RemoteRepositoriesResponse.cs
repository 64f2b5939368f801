namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents the response object we'll receive when we run a query searching for a remote repository.
    /// </summary>
    public class RemoteRepositoriesResponse
    {
        /// <summary>
        /// Gets or sets the response attributes.
        /// <see cref="RemoteRepositoriesResponseAttributes"/>.
        /// </summary>
        public RemoteRepositoriesResponseAttributes Attributes { get; set; }
    }
}
