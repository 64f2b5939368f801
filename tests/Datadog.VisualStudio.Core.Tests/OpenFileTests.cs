/*
 * Runs OpenFileManager against a real temporary repository with two commits of Orders.cs, using
 * the fake editor and git services and scripted dialogs. QueuedViews hands out the given views in
 * order, one per Create call, so each test lists them in the order the manager asks for them. The
 * first test chooses checkout and stash over an uncommitted edit. The second closes the version
 * dialog and expects cancellation with nothing opened.
 */
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Managers.Impl;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Views;
using LibGit2Sharp;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>The Datadog.OpenFile command's job: a link to a file at an older commit, opened in the user's repository.</summary>
public class OpenFileTests
{
    private const string Origin = "https://git.example/shop.git";

    [Fact]
    public async Task CheckingOutTheLinkedCommitStashesPendingChangesAndOpensTheFileAtTheLine()
    {
        var (path, oldCommit) = CreateRepository();
        File.WriteAllText(Path.Combine(path, "Orders.cs"), "edited, not committed");
        // Version dialog first, then the pending-changes dialog, the order in which the manager
        // asks for them.
        var (manager, visualStudio) = CreateManager(path, new VersionView(OpenFileVersionDialogResult.Checkout), new PendingChangesView(PendingChangesDialogResult.Stash));

        // The link carries only a seven-character prefix, yet the checkout must land on the full
        // commit.
        await manager.OpenFileAsync(OpenFileRequest.Create($"ide://open?file=Orders.cs&line=2&commit={oldCommit[..7]}&origin={Uri.EscapeDataString(Origin)}"));

        using var repository = new Repository(path);
        Assert.Equal(oldCommit, repository.Head.Tip.Sha);
        // The uncommitted edit is kept as one stash, and the file shows the old commit's content.
        Assert.Single(repository.Stashes);
        Assert.Equal("class Orders { }", File.ReadAllText(Path.Combine(path, "Orders.cs")));
        // The fake records the link's line=2 as :1, one less than the link's line.
        Assert.Equal([$"{Path.Combine(path, "Orders.cs")}:1"], visualStudio.Opened);
    }

    [Fact]
    public async Task ClosingTheVersionDialogCancelsWithoutOpeningAnything()
    {
        var (path, oldCommit) = CreateRepository();
        var (manager, visualStudio) = CreateManager(path, new VersionView(null));

        // Built directly with the full SHA rather than parsed from a link.
        await Assert.ThrowsAsync<CancelledException>(() => manager.OpenFileAsync(new OpenFileRequest { File = "Orders.cs", Line = 2, Commit = oldCommit, Origin = Origin }));

        Assert.Empty(visualStudio.Opened);
    }

    private static (OpenFileManager, FakeVisualStudio) CreateManager(string path, params IView[] views)
    {
        var policies = Policies.CreateRegistry();
        var visualStudio = new FakeVisualStudio(path);
        // The fakes work on the real repository path, so the checkout and stash asserted above
        // happen on disk.
        var manager = new OpenFileManager(NullLogger.Instance, new FakeGitService(policies, path), new FakeSourceLocator(), visualStudio, new QueuedViews(views), new InlineDispatcher(), new FileSystem());
        return (manager, visualStudio);
    }

    /// <summary>A repository with the remote of the link and two commits of Orders.cs; gives the first.</summary>
    private static (string Path, string OldCommit) CreateRepository()
    {
        var path = Directory.CreateTempSubdirectory("open-").FullName;
        Repository.Init(path);
        using var repository = new Repository(path);
        // Sets the identity in the repository's own config so operations that take the signature
        // from config can find one.
        repository.Config.Set("user.name", "Dev");
        repository.Config.Set("user.email", "dev@example.com");
        repository.Network.Remotes.Add("origin", Origin);
        var author = new Signature("Dev", "dev@example.com", DateTimeOffset.Now);
        // Writes the text, stages everything and commits with the text as the message too,
        // returning the new SHA.
        string Commit(string text)
        {
            File.WriteAllText(Path.Combine(path, "Orders.cs"), text);
            Commands.Stage(repository, "*");
            return repository.Commit(text, author, author).Sha;
        }

        var oldCommit = Commit("class Orders { }");
        Commit("class Orders { void Place() { } }");
        return (path, oldCommit);
    }

    private sealed class QueuedViews(IView[] views) : IViewFactory
    {
        private readonly Queue<IView> queue = new(views);

        /// <summary>
        /// Queue.Dequeue throws InvalidOperationException when more views are asked for than were
        /// queued, and the cast throws InvalidCastException if the next view is not of the asked
        /// type.
        /// </summary>
        public T Create<T>() where T : IView => (T)queue.Dequeue();

        public IView Create(IAdornmentTag tag) => throw new NotSupportedException();
    }

    private sealed class VersionView(OpenFileVersionDialogResult? choice) : IOpenFileVersionView
    {
        public object DataContext { get; set; }

        /// <summary>
        /// A null choice stands for a closed dialog: ShowModal returns false and Result is the
        /// enum's default, which the second test expects the manager to treat as a cancel.
        /// </summary>
        public OpenFileVersionDialogResult Result => choice ?? default;

        public bool? ShowModal() => choice.HasValue;
    }

    private sealed class PendingChangesView(PendingChangesDialogResult choice) : IOpenFilePendingChangesView
    {
        public object DataContext { get; set; }

        public PendingChangesDialogResult Result => choice;

        /// <summary>
        /// Reports the dialog as accepted every time.
        /// </summary>
        public bool? ShowModal() => true;
    }
}
