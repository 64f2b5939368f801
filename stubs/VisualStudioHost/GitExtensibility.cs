// Plain stand-in for Visual Studio's TeamFoundation Git extensibility interfaces, which no package serves: the
// repositories Visual Studio has open, with their current branch and remotes. Visual Studio hands in IGitExt3.
namespace Microsoft.VisualStudio.TeamFoundation.Git.Extensibility;

public interface IGitExt3
{
    /// <summary>Null when Visual Studio has no repository list.</summary>
    IReadOnlyList<IGitRepositoryInfo2> ActiveRepositories { get; }
}

public interface IGitRepositoryInfo2
{
    string RepositoryPath { get; }

    IGitBranchInfo CurrentBranch { get; }

    IReadOnlyList<IGitRemoteInfo> Remotes { get; }
}

public interface IGitBranchInfo
{
    string Name { get; }

    string HeadSha { get; }

    string UpstreamBranchNameOnRemote { get; }
}

public interface IGitRemoteInfo
{
    string Name { get; }

    string FetchUrl { get; }

    string PushUrl { get; }
}
