using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Models;

public interface ILogLineAdornmentTag : IAdornmentTag
{
    /// <summary>
    /// The log clusters matching the line this adornment shows.
    /// </summary>
    SimilarClusters SimilarClusters { get; }
}
