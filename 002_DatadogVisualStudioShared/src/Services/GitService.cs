/*
 * Wraps the Visual Studio Git extension's list of active repositories and LibGit2Sharp's clone and
 * discover calls behind IGitService, and turns repository paths into GitRepository objects that
 * share this service's logger and policy registry. The synchronous lookups read ActiveRepositories
 * directly, while the async ones first move to the main thread whenever the dispatcher reports no
 * access. Origin matching differs by method: IsActiveRepository compares a fetch URL exactly after
 * removing ".git", while GetActiveRepositoryAsync accepts any case-insensitive substring match. A
 * missing extension or repository list gives false, an empty list or null depending on the method.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;

using LibGit2Sharp;

using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TeamFoundation.Git.Extensibility;
using Polly.Registry;

namespace Datadog.VisualStudio.Shared.Services;

internal class GitService : IGitService
{
    private const string GitExt = ".git";
    private readonly IGitExt3 git;
    private readonly ILogger logger;
    private readonly IDispatcher dispatcher;
    private readonly IFileSystem fileSystem;
    private readonly IReadOnlyPolicyRegistry<string> policyRegistry;

    public GitService(ILogger logger, IGitExt3 git, IDispatcher dispatcher, IFileSystem fileSystem, IReadOnlyPolicyRegistry<string> policyRegistry)
    {
        this.git = git;
        this.logger = logger;
        this.dispatcher = dispatcher;
        this.fileSystem = fileSystem;
        this.policyRegistry = policyRegistry;
    }

    /// <summary>
    /// Returns true with the working path of the first active repository that has a remote whose
    /// fetch URL matches origin; path stays null otherwise.
    /// </summary>
    public bool IsActiveRepository(string origin, out string path)
    {
        path = null;

        if (string.IsNullOrWhiteSpace(origin))
        {
            return false;
        }

        if (git.ActiveRepositories == null)
        {
            return false;
        }

        foreach (var repo in git.ActiveRepositories)
        {
            foreach (var remote in repo.Remotes)
            {
                if (remote.FetchUrl.Replace(GitExt, string.Empty) == origin)
                {
                    path = repo.RepositoryPath;
                    return true;
                }
            }
        }

        return false;
    }

    public Task<IGitRepository> CloneAsync(string origin, string destination)
    {
        return Task.Run(() =>
        {
            if (!origin.EndsWith(GitExt))
            {
                origin += GitExt;
            }

            // Runs the blocking clone inside Task.Run and wraps the repository path LibGit2Sharp
            // returns.
            var repositoryPath = Repository.Clone(origin, destination);

            return CreateRepository(repositoryPath);
        });
    }

    public IGitRepository Discover(string path)
    {
        logger.LogInformation("Searching for repository at '{path}'...", path);
        // LibGit2Sharp searches from path upward through parent directories for a repository.
        var repositoryPath = Repository.Discover(path);

        if (string.IsNullOrEmpty(repositoryPath))
        {
            logger.LogInformation("No repository found at '{path}'.", path);
            return null;
        }

        logger.LogInformation("Repository found at '{repositoryPath}'.", repositoryPath);
        return CreateRepository(repositoryPath);
    }

    public IReadOnlyCollection<RepositoryMetadata> GetActiveRepositoriesMetadata()
    {
        // Builds one metadata entry per active repository; an empty list is returned when the
        // extension exposes no repositories.
        var repositories = new List<RepositoryMetadata>();

        if (git.ActiveRepositories == null)
        {
            return repositories;
        }

        foreach (var repository in git.ActiveRepositories)
        {
            var repoMetadata = new RepositoryMetadata
            {
                Path = repository.RepositoryPath
            };

            // Each branch field is copied only when non-empty, so absent values keep the
            // RepositoryMetadata defaults.
            if (repository.CurrentBranch != null)
            {
                if (!string.IsNullOrEmpty(repository.CurrentBranch.HeadSha))
                {
                    repoMetadata.HeadCommitSha = repository.CurrentBranch.HeadSha;
                }

                if (!string.IsNullOrEmpty(repository.CurrentBranch.Name))
                {
                    repoMetadata.HeadBranch = repository.CurrentBranch.Name;
                }

                if (!string.IsNullOrEmpty(repository.CurrentBranch.UpstreamBranchNameOnRemote))
                {
                    repoMetadata.HeadUpstreamBranch = repository.CurrentBranch.UpstreamBranchNameOnRemote;
                }
            }

            // Remotes is only assigned when at least one remote exists.
            if (repository.Remotes?.Count > 0)
            {
                repoMetadata.Remotes = new List<RemoteRepositoryMetadata>();
                repository.Remotes?.ForEach(
                    remote =>
                {
                    repoMetadata.Remotes.Add(new RemoteRepositoryMetadata
                    {
                        Name = remote.Name,
                        FetchURL = remote.FetchUrl,
                        PushURL = remote.PushUrl
                    });
                });
            }

            repositories.Add(repoMetadata);
        }

        return repositories;
    }

    public async Task<IReadOnlyCollection<IGitRepository>> GetActiveRepositoriesAsync()
    {
        if (!dispatcher.CheckAccess())
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        }

        // Yields null rather than an empty list when the extension or its repository list is
        // missing.
        return git?.ActiveRepositories?.Select(repo => CreateRepository(repo.RepositoryPath)).ToList();
    }

    public async Task<IGitRepository> GetActiveRepositoryAsync(string repositoryUrl)
    {
        if (string.IsNullOrEmpty(repositoryUrl))
        {
            throw new ArgumentNullException(nameof(repositoryUrl));
        }

        if (!dispatcher.CheckAccess())
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        }

        // Picks the first active repository for which HasOrigin matches, so with several matching
        // clones the extension's order decides.
        var repo = git?.ActiveRepositories?.FirstOrDefault(repo => HasOrigin(repo, repositoryUrl));
        return repo == null ? null : CreateRepository(repo.RepositoryPath);
    }

    public async Task<IList<string>> GetActiveWorkingDirectoriesAsync()
    {
        if (!dispatcher.CheckAccess())
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        }

        // Leaves out repositories whose working directory no longer exists on disk.
        return git?.ActiveRepositories?
                  .Where(repo => fileSystem.DirectoryExists(repo.RepositoryPath))
                  .Select(repo => repo.RepositoryPath)
                  .ToList();
    }

    private bool HasOrigin(IGitRepositoryInfo2 repo, string repositoryUrl)
    {
        return repo?.Remotes?.Any(remote => remote.FetchUrl?.IndexOf(repositoryUrl, StringComparison.OrdinalIgnoreCase) != -1) == true;
    }

    private IGitRepository CreateRepository(string path)
    {
        return new GitRepository(logger, policyRegistry, path);
    }
}
