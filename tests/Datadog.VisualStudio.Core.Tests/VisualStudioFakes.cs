/*
 * Each class answers one Core service interface with fixed values or with state read from disk and
 * git at call time. FakeVisualStudio, FakeSymbolLocator, FakeNavigator, FakeClipboard and
 * FakeDialogService keep what they were asked in public lists or properties, which can be
 * inspected afterwards. FakeGitService builds a fresh GitRepository from its constructor paths on
 * each query, all sharing one policy registry. The solution directory and the repository paths
 * must exist before the queries that read them are called.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.Views;
using LibGit2Sharp;
using Microsoft.Extensions.Logging.Abstractions;
using Polly.Registry;

namespace Datadog.VisualStudio.Core.Tests;

// In place of what Visual Studio or the desktop supplies to Core: a solution in one directory, its
// git repositories, its symbols, the UI thread, the browser and the clipboard. Each records what it
// was asked to do.

public class FakeVisualStudio(string solutionDirectory) : IVisualStudioService
{
    /// <summary>
    /// Holds, in call order, "file:line" for file opens and previews, the bare path for solutions
    /// and the command name for commands.
    /// </summary>
    public List<string> Opened { get; } = [];

    /// <summary>
    /// Each instance creates its own new temporary subdirectory at construction; nothing here
    /// removes it.
    /// </summary>
    public string UserDirectory { get; } = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// Only a path is built; no file is required to exist there.
    /// </summary>
    public string Solution => Path.Combine(solutionDirectory, "Shop.sln");

    public Task<bool> IsSolutionOpenAsync() => Task.FromResult(true);

    /// <summary>
    /// checkFileExists is ignored, and the list holds just the one Solution path.
    /// </summary>
    public Task<IReadOnlyCollection<string>> GetRecentSolutionsAsync(bool checkFileExists) => Task.FromResult<IReadOnlyCollection<string>>([Solution]);

    /// <summary>
    /// The preview flag is dropped, so OpenFileAsync("a.cs", 12) and PreviewFileAsync("a.cs", 12)
    /// both record "a.cs:12"; the default line gives "a.cs:0".
    /// </summary>
    public Task OpenFileAsync(string file, int line = 0, bool preview = false) => Record($"{file}:{line}");

    public Task PreviewFileAsync(string file, int line) => Record($"{file}:{line}");

    public Task OpenSolutionAsync(string file) => Record(file);

    public Task IsFileOpenAsync(string file) => Task.CompletedTask;

    /// <summary>
    /// Only the command is recorded; argument and maxRetries are ignored and the result is always
    /// true.
    /// </summary>
    public async Task<bool> ExecuteCommandAsync(string command, string argument = null, int maxRetries = 5)
    {
        await Record(command);
        return true;
    }

    public Task<string> GetSolutionUserDirectoryAsync() => Task.FromResult(UserDirectory);

    public Task ShowStatusBarMessageAsync(string message) => Task.CompletedTask;

    public Task ShowInfoBarMessageAsync(string message, string fileName = null) => Task.CompletedTask;

    public Task<bool> OpenFolderAsync(string path) => Task.FromResult(true);

    public Task<string> GetActiveDocumentFileNameAsync() => Task.FromResult<string>(null);

    public Task<string> GetProjectNameAsync(string fileName, CancellationToken cancellationToken) => Task.FromResult("Shop");

    public Task<IReadOnlyCollection<SolutionItemInfo>> GetSolutionItemsAsync() => Task.FromResult<IReadOnlyCollection<SolutionItemInfo>>([]);

    /// <summary>
    /// Lists .cs files recursively under the src subdirectory at each call, so .cs files outside
    /// src are excluded; Directory.GetFiles throws if src does not exist.
    /// </summary>
    public Task<IReadOnlyCollection<string>> GetSolutionFilesAsync() =>
        Task.FromResult<IReadOnlyCollection<string>>(Directory.GetFiles(Path.Combine(solutionDirectory, "src"), "*.cs", SearchOption.AllDirectories));

    public Task ShowStatusBarProgressAsync(string message, int progress, int total) => Task.CompletedTask;

    public void ShowToolBar()
    {
    }

    public void CreateErrorList()
    {
    }

    public Task<bool> HasUnsavedChangesAsync(string filePath) => Task.FromResult(false);

    public Task<ISet<string>> GetAllMethodNamesInCurrentSolutionAsync() => Task.FromResult<ISet<string>>(new HashSet<string>());

    public Task CreateStatusBarAsync(Func<IView> viewFactory) => Task.CompletedTask;

    private Task Record(string what)
    {
        // List<T> is not safe for concurrent Add, so each record takes the list's own lock; reads
        // of Opened do not take it.
        lock (Opened)
        {
            Opened.Add(what);
        }

        return Task.CompletedTask;
    }
}

/// <summary>The active repositories of the solution, opened as Core's GitRepository, as the extension's GitService does.</summary>
public class FakeGitService(IReadOnlyPolicyRegistry<string> policies, params string[] paths) : IGitService
{
    public bool IsActiveRepository(string origin, out string path)
    {
        // Opens each candidate in order and disposes it after checking its remotes, stopping at
        // the first match; with no match, path is null and the method returns false.
        path = paths.FirstOrDefault(candidate =>
        {
            using var repository = Open(candidate);
            return repository.HasRemote(origin);
        });
        return path != null;
    }

    /// <summary>
    /// LibGit2Sharp's Discover returns the repository path found from the given path upward, or
    /// null, in which case null is returned.
    /// </summary>
    public IGitRepository Discover(string path) => Repository.Discover(path) is { } found ? Open(found) : null;

    /// <summary>
    /// Cloning is unsupported and throws.
    /// </summary>
    public Task<IGitRepository> CloneAsync(string origin, string path) => throw new NotSupportedException();

    /// <summary>False while the solution is not yet open: there are no active repositories then.</summary>
    public bool IsSolutionOpen { get; set; } = true;

    /// <summary>
    /// Each call opens a new GitRepository per path, which the caller then owns.
    /// </summary>
    public Task<IReadOnlyCollection<IGitRepository>> GetActiveRepositoriesAsync() =>
        Task.FromResult<IReadOnlyCollection<IGitRepository>>(IsSolutionOpen ? paths.Select(Open).ToList() : []);

    /// <summary>
    /// ToList runs the query inside the call, so each LibGit2Sharp Repository is disposed before
    /// returning; Tip is null on a branch with no commits, leaving HeadCommitSha null.
    /// </summary>
    public IReadOnlyCollection<RepositoryMetadata> GetActiveRepositoriesMetadata() => paths.Select(path =>
    {
        using var repository = new Repository(path);
        return new RepositoryMetadata
        {
            Path = path,
            HeadBranch = repository.Head.FriendlyName,
            HeadCommitSha = repository.Head.Tip?.Sha,
            Remotes = repository.Network.Remotes.Select(remote => new RemoteRepositoryMetadata { Name = remote.Name, FetchURL = remote.Url, PushURL = remote.PushUrl }).ToList(),
        };
    }).ToList();

    /// <summary>
    /// Select is lazy, so repositories are opened in path order only until the first one with the
    /// remote; null when none has it.
    /// </summary>
    public Task<IGitRepository> GetActiveRepositoryAsync(string origin) =>
        Task.FromResult(paths.Select(Open).FirstOrDefault(repository => repository.HasRemote(origin)));

    public Task<IList<string>> GetActiveWorkingDirectoriesAsync() => Task.FromResult<IList<string>>(paths.ToList());

    /// <summary>
    /// Every query goes through here with a null logger and the shared policy registry.
    /// </summary>
    private IGitRepository Open(string path) => new GitRepository(NullLogger.Instance, policies, path);
}

/// <summary>The solution's symbols: the methods it declares, named "Class.Method" (locating them in files is Roslyn's part).</summary>
public class FakeSymbolLocator(params string[] methods) : ISymbolLocator
{
    /// <summary>
    /// Holds members in the form they were navigated to, with the four-argument overload adding
    /// "Class.Method".
    /// </summary>
    public List<string> Visited { get; } = [];

    public Task<SourceLocation> GetLocationAsync(string member) => Task.FromResult<SourceLocation>(null);

    public Task GoToSourceAsync(string member) => Visit(member);

    /// <summary>
    /// A substring test: "Shop.Cart.Add(int)" passes when "Cart.Add" was given, unlike the exact
    /// match of the four-argument overload.
    /// </summary>
    public Task<bool> CanGoToSourceAsync(string member) => Task.FromResult(methods.Any(member.Contains));

    public Task<SourceLocation> GetLocationAsync(string assemblyName, string className, string methodName, string methodSignature) => Task.FromResult<SourceLocation>(null);

    /// <summary>Asynchronous, as Roslyn's lookup is.</summary>
    public async Task<bool> CanGoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature)
    {
        // Yield makes the returned task finish later rather than synchronously; assembly name and
        // signature play no part, so class Cart with method Add matches "Cart.Add".
        await Task.Yield();
        return methods.Contains($"{className}.{methodName}");
    }

    public Task GoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature) => Visit($"{className}.{methodName}");

    private Task Visit(string member)
    {
        Visited.Add(member);
        return Task.CompletedTask;
    }
}

/// <summary>Lines of older commits are not followed here (the extension's SourceLocator diffs them against the editor's buffer).</summary>
public class FakeSourceLocator : ISourceLocator
{
    /// <summary>
    /// Both overloads return null, so callers always take their no-location path.
    /// </summary>
    public Task<SourceLocation> GetLocationAsync(string repositoryUrl, string commit, string relativeFilePath, int? lineNumber) => Task.FromResult<SourceLocation>(null);

    public Task<SourceLocation> GetLocationAsync(IGitRepository repository, string commit, string relativeFilePath, int? zeroBasedLineNumber) => Task.FromResult<SourceLocation>(null);
}

/// <summary>The UI thread is the caller's.</summary>
public class InlineDispatcher : IDispatcher, IDisposable
{
    /// <summary>
    /// Always true, so callers never switch threads.
    /// </summary>
    public bool CheckAccess() => true;

    /// <summary>
    /// Both run the action synchronously on the caller's thread, so exceptions reach the caller
    /// directly.
    /// </summary>
    public void Invoke(Action action) => action();

    public void FireAndForget(Action action) => action();

    public Task SwitchToMainThreadAsync() => Task.CompletedTask;

    /// <summary>
    /// Returns itself, whose Dispose does nothing; processing is never actually suspended.
    /// </summary>
    public IDisposable DisableProcessing() => this;

    public void Dispose()
    {
    }
}

public class FakeNavigator : INavigator
{
    public List<string> Visited { get; } = [];

    /// <summary>
    /// A null Uri turns into a recorded null.
    /// </summary>
    public bool TryNavigate(Uri uri) => TryNavigate(uri?.ToString());

    public bool TryNavigate(string url)
    {
        Visited.Add(url);
        return true;
    }

    public bool TryNavigateToDatadog(string path) => TryNavigate(path);

    public bool TryNavigateToService(string service) => TryNavigate("service:" + service);

    public bool TryNavigateToCommit(string repositoryUrl, string commit) => TryNavigate($"{repositoryUrl}@{commit}");
}

public class FakeClipboard : IClipboardService
{
    /// <summary>
    /// Null until SetText is first called; afterwards it holds only the latest text.
    /// </summary>
    public string Text { get; private set; }

    public void SetText(string text) => Text = text;
}

public class FakeDialogService : IDialogService
{
    public List<string> Errors { get; } = [];

    /// <summary>
    /// Dialogs always answer OK and confirmations always Yes, so confirmed actions proceed.
    /// </summary>
    public DialogResult ShowDialog(string message, DialogIcon icon) => DialogResult.OK;

    public DialogResult ShowConfirmation(string message) => DialogResult.Yes;

    /// <summary>
    /// Errors are kept in order so they can be read back.
    /// </summary>
    public DialogResult ShowError(string message)
    {
        Errors.Add(message);
        return DialogResult.OK;
    }

    /// <summary>
    /// Behaves as if cancelled, with a null path.
    /// </summary>
    public DialogResult ShowOpenFileDialog(out string filePath, bool checkFileExists = true, bool checkPathExists = true, string filter = null, string defaultExt = null)
    {
        filePath = null;
        return DialogResult.Cancel;
    }

    /// <summary>
    /// Reports the analyzer as ready without looking at either argument.
    /// </summary>
    public Task<bool> CheckStaticAnalyzerStatusAsync(IVisualStudioService visualStudio, IStaticAnalysisManager manager) => Task.FromResult(true);
}

/// <summary>The extension's output pane.</summary>
public class NullOutputLogger : Services.ILogger
{
    /// <summary>
    /// Every overload discards its input.
    /// </summary>
    public void Log(Exception exception)
    {
    }

    public void Log(Exception exception, string message)
    {
    }

    public void Log(string message)
    {
    }

    public Task LogAsync(string message) => Task.CompletedTask;

    public Task LogAsync(Exception exception) => Task.CompletedTask;

    public Task LogAsync(Exception exception, string message) => Task.CompletedTask;
}
