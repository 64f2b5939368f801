using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Maps a line of a file at a past commit to where it sits in the working copy.
/// </summary>
public interface ISourceLocator
{
    Task<SourceLocation> GetLocationAsync(string repositoryUrl, string commit, string relativeFilePath, int? lineNumber);

    Task<SourceLocation> GetLocationAsync(IGitRepository repository, string commit, string relativeFilePath, int? zeroBasedLineNumber);
}
