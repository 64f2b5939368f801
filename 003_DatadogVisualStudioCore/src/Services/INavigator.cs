namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Opens addresses in the browser.
/// </summary>
public interface INavigator
{
    bool TryNavigate(Uri uri);

    bool TryNavigate(string url);

    /// <summary>
    /// Opens a path or address of the web application of the signed-in site.
    /// </summary>
    bool TryNavigateToDatadog(string path);

    bool TryNavigateToService(string service);

    bool TryNavigateToCommit(string repositoryUrl, string commit);
}
