/*
 * Commits src/Orders/Old.cs in a temporary repository, then renames it to New.cs and stages the
 * rename without committing it. GitRepository must map the old path to the new one and see changes
 * in that directory since the commit. It must also read the old path's content as committed and
 * treat a seven-character prefix of the commit's SHA as the current commit.
 */
using Datadog.VisualStudio.Core.Services.Impl;
using LibGit2Sharp;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

public class GitRepositoryTests
{
    [Fact]
    public async Task FollowsAFileRenamedSinceACommitAndReadsItAsItWasAtThatCommit()
    {
        var path = Directory.CreateTempSubdirectory("repo-").FullName;
        Directory.CreateDirectory(Path.Combine(path, "src", "Orders"));
        File.WriteAllLines(Path.Combine(path, "src", "Orders", "Old.cs"), ["class Orders", "{", "    void Place() { }", "}"]);
        Repository.Init(path);
        string commit;
        // Disposed before GitRepository opens the same path, leaving the staged rename in the
        // index.
        using (var repository = new Repository(path))
        {
            Commands.Stage(repository, "*");
            var author = new Signature("Dev", "dev@example.com", DateTimeOffset.Now);
            commit = repository.Commit("First", author, author).Sha;
            File.Move(Path.Combine(path, "src", "Orders", "Old.cs"), Path.Combine(path, "src", "Orders", "New.cs"));
            Commands.Stage(repository, "*");
        }

        using var git = new GitRepository(NullLogger.Instance, Policies.CreateRegistry(), path);

        // The source locator hands in the file's directory as Path.GetDirectoryName gives it on Windows.
        Assert.Equal(new Dictionary<string, string> { ["src/Orders/Old.cs"] = "src/Orders/New.cs" }, git.GetRenames([@"src\Orders"], commit));
        Assert.True(git.HasChanges([@"src\Orders"], commit));
        Assert.StartsWith("class Orders", await git.GetCachedCommitContentAsync("src/Orders/Old.cs", commit));
        Assert.True(git.IsCurrentCommit(commit[..7]));
    }
}
