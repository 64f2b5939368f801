using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Holds repository handles that must be disposed.
/// </summary>
public interface IGitRepository : IDisposable
{
    string WorkingDirectory { get; }

    string CurrentCommit { get; }

    bool IsDirty();

    string GetLocalFilePath(string file);

    GitCommit GetCommit(string sha);

    /// <summary>
    /// Reset, Stash and CheckoutAsync change the working tree; force lets checkout overwrite local
    /// edits.
    /// </summary>
    void Reset(string commit);

    void Stash(string message);

    Task CheckoutAsync(string commit, bool force);

    bool HasRemote(string origin);

    /// <summary>
    /// True when the repository, reached through the given remote, can show the blame of a line.
    /// </summary>
    Task<bool> CanGoToBlameAsync(string repositoryUrl);

    /// <summary>
    /// Gives the commit checked out, when there is one.
    /// </summary>
    bool TryGetCommit(out string commit);

    bool IsCurrentCommit(string commit);

    /// <summary>
    /// Reads a file as it was at the given commit.
    /// </summary>
    Task<string> GetCachedCommitContentAsync(string file, string commit);

    /// <summary>
    /// Maps paths to their renamed paths relative to the commit.
    /// </summary>
    Dictionary<string, string> GetRenames(IEnumerable<string> paths, string commit);

    bool HasPendingChanges();

    bool HasPendingChanges(IEnumerable<string> paths);

    /// <summary>
    /// Checks the given paths for changes against the commit, as opposed to pending local edits.
    /// </summary>
    bool HasChanges(IEnumerable<string> paths, string commit);
}
