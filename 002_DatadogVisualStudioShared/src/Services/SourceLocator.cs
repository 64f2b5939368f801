/*
 * Maps a file and zero-based line recorded at a given commit to where that content is now in the
 * local working tree. The public entry resolves the active repository for a URL through
 * IGitService, then the repository overload follows renames in the file's directory since the
 * commit, checks that the file exists, and returns the line unchanged when nothing can have moved
 * it. Otherwise it diffs the commit's version against the current editor buffer or disk text and
 * maps the line through that diff. Any failure is logged and yields null.
 */
using System.IO;

using Community.VisualStudio.Toolkit;

using Datadog.VisualStudio.Core.Extensions;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;

using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;

using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Services;

public class SourceLocator : ISourceLocator
{
    private ILogger logger;
    private IGitService git;
    private IFileSystem fileSystem;
    private IVisualStudioService visualStudio;
    private readonly ISideBySideDiffBuilder diffBuilder;

    public SourceLocator(ILogger logger, IGitService git, IFileSystem fileSystem, IVisualStudioService visualStudio)
    {
        this.logger = logger;
        this.git = git;
        this.fileSystem = fileSystem;
        this.visualStudio = visualStudio;
        this.diffBuilder = new SideBySideDiffBuilder(new Differ());
    }

    public async Task<SourceLocation> GetLocationAsync(string repositoryUrl, string commit, string relativeFilePath, int? lineNumber)
    {
        SourceLocation location = null;
        // The repository is disposed after the lookup; when no active repository matches, the
        // result is null.
        using (var repo = await git.GetActiveRepositoryAsync(repositoryUrl))
        {
            if (repo != null)
            {
                location = await GetLocationAsync(repo, commit, relativeFilePath, lineNumber);
            }

            return location;
        }
    }

    public async Task<SourceLocation> GetLocationAsync(IGitRepository repository, string commit, string relativeFilePath, int? zeroBasedLineNumber)
    {
        Ensure.NotNull(repository, nameof(GetLocationAsync));
        Ensure.NotEmpty(commit, nameof(GetLocationAsync));
        Ensure.NotEmpty(relativeFilePath, nameof(GetLocationAsync));
        var sw = System.Diagnostics.Stopwatch.StartNew();

        try
        {
            // Files at the repository root have an empty directory name and always give null, e.g.
            // "Program.cs".
            var relativeDirectory = Path.GetDirectoryName(relativeFilePath);
            if (string.IsNullOrEmpty(relativeDirectory))
            {
                // File is not in a subdirectory
                return null;
            }

            var renames = repository.GetRenames(new List<string> { relativeDirectory }, commit);
            // Uses the renamed path when the rename map has a non-empty entry for this file,
            // otherwise keeps the original relative path.
            var filePath = renames != null && renames.TryGetValue(relativeFilePath, out string newPath) && !string.IsNullOrEmpty(newPath) ? newPath : relativeFilePath;

            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

            // Git paths use forward slashes, so they are converted before joining to the working
            // directory.
            var absoluteFilePath = Path.Combine(repository.WorkingDirectory, filePath.Replace("/", "\\"));
            if (!fileSystem.FileExists(absoluteFilePath))
            {
                return null;
            }

            // A missing or negative line still locates the file, just without a line.
            if (!zeroBasedLineNumber.HasValue || zeroBasedLineNumber < 0)
            {
                return new SourceLocation(absoluteFilePath);
            }

            // Fast path: with no unsaved editor edits, a clean working tree and no changes in the
            // directory since the commit, the line cannot have shifted.
            if (await visualStudio.HasUnsavedChangesAsync(absoluteFilePath) == false && repository.IsDirty() == false &&
                repository.HasChanges(new List<string> { relativeDirectory }, commit) == false)
            {
                return new SourceLocation(absoluteFilePath, zeroBasedLineNumber!.Value);
            }

            // Commit content is read with the original relative path, while the current text below
            // comes from the possibly renamed file.
            var commitContent = await repository.GetCachedCommitContentAsync(relativeFilePath, commit);

            if (string.IsNullOrEmpty(commitContent))
            {
                return null;
            }

            var lineCountInCommit = commitContent.CountLines();
            if (zeroBasedLineNumber >= lineCountInCommit)
            {
                // Line does not exist in commit
                return null;
            }

            var textContent = await GetBufferOrFileContentAsync(absoluteFilePath);
            // The diff runs from the commit text to the current text, and FindLine maps the old
            // line index to its new position; a null result gives a null location.
            var diffsForLine = diffBuilder.BuildDiffModel(commitContent, textContent);
            var updatedLineNumber = diffsForLine.FindLine(zeroBasedLineNumber!.Value, true);

            return !updatedLineNumber.HasValue ? null : new SourceLocation(absoluteFilePath, updatedLineNumber.Value);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to find current location of '{relativeFilePath}:{lineNumber}'.", relativeFilePath, zeroBasedLineNumber);
            return null;
        }
    }

    /// <summary>
    /// Prefers the open document's text buffer so unsaved edits are included, reading the view on
    /// the main thread, and falls back to the file on disk when the file is not open or has no
    /// view.
    /// </summary>
    private async Task<string> GetBufferOrFileContentAsync(string filePath)
    {
        if (await VS.Documents.IsOpenAsync(filePath))
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            var view = await VS.Documents.GetDocumentViewAsync(filePath);
            if (view is not null)
            {
                return view.TextBuffer.CurrentSnapshot.GetText();
            }
        }

        fileSystem.EnsureFileExists(filePath);
        return fileSystem.ReadAllText(filePath);
    }
}
