using System.Text.RegularExpressions;
using Datadog.VisualStudio.Core.Models;
using LibGit2Sharp;
using Polly;
using Polly.Registry;

namespace Datadog.VisualStudio.Core.Services.Impl;

/// <summary>
/// A local git repository, read and changed through LibGit2Sharp. File paths are relative to the
/// working directory and use forward slashes, as git does.
/// </summary>
public sealed class GitRepository : IGitRepository
{
    private readonly Microsoft.Extensions.Logging.ILogger logger;
    private readonly IReadOnlyPolicyRegistry<string> policyRegistry;
    private readonly Repository repository;

    public GitRepository(Microsoft.Extensions.Logging.ILogger logger, IReadOnlyPolicyRegistry<string> policyRegistry, string path)
    {
        this.logger = logger;
        this.policyRegistry = policyRegistry;
        repository = new Repository(path);
    }

    public string WorkingDirectory => repository.Info.WorkingDirectory;

    public string CurrentCommit => repository.Head.Tip?.Sha;

    public bool IsDirty() => repository.RetrieveStatus(new StatusOptions()).IsDirty;

    public string GetLocalFilePath(string file) =>
        Path.GetFullPath(Path.Combine(WorkingDirectory, file.Replace('/', Path.DirectorySeparatorChar)));

    /// <summary>
    /// Null when the repository has no such commit.
    /// </summary>
    public GitCommit GetCommit(string sha)
    {
        var commit = repository.Lookup<Commit>(sha);
        return commit == null ? null : new GitCommit { Sha = commit.Sha, When = commit.Committer.When };
    }

    public void Reset(string commit) => repository.Reset(ResetMode.Hard, commit);

    public void Stash(string message) => repository.Stashes.Add(repository.Config.BuildSignature(DateTimeOffset.Now), message);

    public Task CheckoutAsync(string commit, bool force) => Task.Run(() =>
        Commands.Checkout(repository, commit, new CheckoutOptions { CheckoutModifiers = force ? CheckoutModifiers.Force : CheckoutModifiers.None }));

    /// <summary>
    /// Compares without scheme, user, ".git" and case, so "https://host/org/repo" matches a remote
    /// "https://host/org/repo.git" and its ssh form "git@host:org/repo.git".
    /// </summary>
    public bool HasRemote(string origin) =>
        !string.IsNullOrEmpty(origin) &&
        repository.Network.Remotes.Any(remote => string.Equals(TrimGit(remote.Url), TrimGit(origin), StringComparison.OrdinalIgnoreCase));

    public Task<bool> CanGoToBlameAsync(string repositoryUrl) => Task.FromResult(HasRemote(repositoryUrl) && CurrentCommit != null);

    public bool TryGetCommit(out string commit)
    {
        commit = CurrentCommit;
        return commit != null;
    }

    public bool IsCurrentCommit(string commit) =>
        !string.IsNullOrEmpty(commit) && CurrentCommit?.StartsWith(commit, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// The text of the file at the commit, null when either is missing. Contents are cached
    /// through the registry's cache policy, keyed by commit and file.
    /// </summary>
    public Task<string> GetCachedCommitContentAsync(string file, string commit)
    {
        return policyRegistry.Get<IAsyncPolicy>(PolicyNames.AsyncCachePolicy).ExecuteAsync(
            _ => Task.FromResult((repository.Lookup<Commit>(commit)?[file]?.Target as Blob)?.GetContentText()),
            new Context($"commit-content-{commit}-{file}"));
    }

    /// <summary>
    /// Follows the files under the given paths from the commit to the working tree and maps each
    /// renamed file's old path to its new one.
    /// </summary>
    public Dictionary<string, string> GetRenames(IEnumerable<string> paths, string commit)
    {
        var changes = repository.Diff.Compare<TreeChanges>(
            repository.Lookup<Commit>(commit)?.Tree,
            DiffTargets.Index | DiffTargets.WorkingDirectory,
            paths.Select(GitPath),
            null,
            new CompareOptions { Similarity = SimilarityOptions.Renames });
        return changes.Renamed.ToDictionary(change => change.OldPath, change => change.Path);
    }

    public bool HasPendingChanges() => IsDirty();

    public bool HasPendingChanges(IEnumerable<string> paths) =>
        paths.Any(path => repository.RetrieveStatus(new StatusOptions { PathSpec = new[] { path } }).IsDirty);

    /// <summary>
    /// True when the files under the given paths differ between the commit and the working tree.
    /// </summary>
    public bool HasChanges(IEnumerable<string> paths, string commit) =>
        repository.Diff.Compare<TreeChanges>(repository.Lookup<Commit>(commit)?.Tree, DiffTargets.Index | DiffTargets.WorkingDirectory, paths.Select(GitPath)).Count > 0;

    public void Dispose() => repository.Dispose();

    /// <summary>
    /// Callers may hand in a directory in Windows form, as Path.GetDirectoryName gives it there.
    /// </summary>
    private static string GitPath(string path) => path.Replace('\\', '/');

    /// <summary>
    /// Gives "host/org/repo" for either form.
    /// </summary>
    private static string TrimGit(string url) =>
        url == null ? null : Regex.Replace(url.Trim().TrimEnd('/').Replace(".git", string.Empty), @"^([a-z+]+://)?([^@/]+@)?([^/:]+)[:/]", "$3/", RegexOptions.IgnoreCase);
}
