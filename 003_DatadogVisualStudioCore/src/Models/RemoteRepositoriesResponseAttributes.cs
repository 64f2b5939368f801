using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models
{
    /// <summary>
    /// Represents the response attributes for targeted repository query.
    /// </summary>
    public class RemoteRepositoriesResponseAttributes
    {
        /// <summary>
        /// Gets or sets the list of matching repositories
        /// based on the URLs in the query.
        /// </summary>
        public List<RemoteRepository> Repositories { get; set; }
    }
}
