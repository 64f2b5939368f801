/*
 * Finds, discovers and clones Git repositories and lists the active ones, their metadata and
 * working directories; IsActiveRepository gives back a path through an out value.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

public interface IGitService
{
    bool IsActiveRepository(string origin, out string path);

    IGitRepository Discover(string path);

    Task<IGitRepository> CloneAsync(string origin, string path);

    Task<IReadOnlyCollection<IGitRepository>> GetActiveRepositoriesAsync();

    IReadOnlyCollection<RepositoryMetadata> GetActiveRepositoriesMetadata();

    Task<IGitRepository> GetActiveRepositoryAsync(string origin);

    Task<IList<string>> GetActiveWorkingDirectoriesAsync();
}
