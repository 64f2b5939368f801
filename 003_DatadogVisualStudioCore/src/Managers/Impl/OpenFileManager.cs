using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Managers.Impl;

/// <summary>
/// Opens the file of a link (repository, commit, path and one-based line) in the user's copy of the
/// repository. Without a copy the user may clone one; at another commit the user chooses to preview
/// the file at that commit, check the commit out (stashing or overwriting pending changes) or open
/// the current file at the line the old one moved to. Closing a dialog cancels the request.
/// </summary>
public class OpenFileManager : IOpenFileManager
{
    private readonly ILogger logger;
    private readonly IGitService git;
    private readonly ISourceLocator sourceLocator;
    private readonly IVisualStudioService visualStudio;
    private readonly IViewFactory viewFactory;
    private readonly IDispatcher dispatcher;
    private readonly IFileSystem fileSystem;

    public OpenFileManager(ILogger logger, IGitService git, ISourceLocator sourceLocator, IVisualStudioService visualStudio, IViewFactory viewFactory, IDispatcher dispatcher, IFileSystem fileSystem)
    {
        this.logger = logger;
        this.git = git;
        this.sourceLocator = sourceLocator;
        this.visualStudio = visualStudio;
        this.viewFactory = viewFactory;
        this.dispatcher = dispatcher;
        this.fileSystem = fileSystem;
    }

    public async Task OpenFileAsync(OpenFileRequest request)
    {
        if (string.IsNullOrEmpty(request?.File))
        {
            throw new ArgumentException("The request names no file.", nameof(request));
        }

        // The link's line is one-based (0 when it has none); Visual Studio's are zero-based.
        var line = request.Line - 1;

        // Without a repository the file is a path on this machine.
        if (string.IsNullOrEmpty(request.Origin))
        {
            await visualStudio.OpenFileAsync(request.File, line);
            return;
        }

        using var repository = await git.GetActiveRepositoryAsync(request.Origin) ?? await CloneAsync(request.Origin);
        if (string.IsNullOrEmpty(request.Commit) || repository.IsCurrentCommit(request.Commit))
        {
            await visualStudio.OpenFileAsync(repository.GetLocalFilePath(request.File), line);
            return;
        }

        var version = await ShowAsync<IOpenFileVersionView>();
        switch (version.Result)
        {
            case OpenFileVersionDialogResult.Preview:
                await PreviewAsync(repository, request, line);
                break;
            case OpenFileVersionDialogResult.Checkout:
                await CheckoutAsync(repository, request.Commit);
                await visualStudio.OpenFileAsync(repository.GetLocalFilePath(request.File), line);
                break;
            default:
                var location = await sourceLocator.GetLocationAsync(repository, request.Commit, request.File, line);
                await visualStudio.OpenFileAsync(location?.FilePath ?? repository.GetLocalFilePath(request.File), location?.Line ?? line);
                break;
        }
    }

    private async Task<IGitRepository> CloneAsync(string origin)
    {
        var view = await ShowAsync<ICloneRepositoryView>();
        logger.LogInformation("Cloning '{origin}' into '{path}'...", origin, view.LocalPath);
        var repository = await git.CloneAsync(origin, view.LocalPath);
        await visualStudio.OpenFolderAsync(repository.WorkingDirectory);
        return repository;
    }

    /// <summary>
    /// The file as it was at the commit, in a read-only temporary file.
    /// </summary>
    private async Task PreviewAsync(IGitRepository repository, OpenFileRequest request, int line)
    {
        var content = await repository.GetCachedCommitContentAsync(request.File, request.Commit);
        var tempFile = Path.ChangeExtension(fileSystem.GetTempFileName(), Path.GetExtension(request.File));
        fileSystem.WriteAllText(tempFile, content);
        fileSystem.MakeReadOnly(tempFile);
        await visualStudio.PreviewFileAsync(tempFile, line);
    }

    private async Task CheckoutAsync(IGitRepository repository, string commit)
    {
        var force = false;
        if (repository.HasPendingChanges())
        {
            var pendingChanges = await ShowAsync<IOpenFilePendingChangesView>();
            if (pendingChanges.Result == PendingChangesDialogResult.Stash)
            {
                repository.Stash($"Before checking out {commit}");
            }
            else
            {
                force = true;
            }
        }

        await repository.CheckoutAsync(commit, force);
    }

    /// <summary>
    /// Shows the dialog on the main thread; any answer but OK cancels the request.
    /// </summary>
    private async Task<T> ShowAsync<T>() where T : IView
    {
        await dispatcher.SwitchToMainThreadAsync();
        var view = viewFactory.Create<T>();
        var accepted = view switch
        {
            ICloneRepositoryView clone => clone.ShowModal(),
            IOpenFileVersionView version => version.ShowModal(),
            IOpenFilePendingChangesView pendingChanges => pendingChanges.ShowModal(),
            _ => null,
        };

        return accepted == true ? view : throw new CancelledException();
    }
}
