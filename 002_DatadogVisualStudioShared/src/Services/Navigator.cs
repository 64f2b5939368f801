using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Datadog.VisualStudio.Shared.Services;

/// <summary>
/// Opens http and https addresses in the system browser. Paths of the web application are taken
/// relative to the site the user signs in to (the DefaultURL setting).
/// </summary>
internal class Navigator : INavigator
{
    private readonly ILogger logger;
    private readonly IUserSettings userSettings;

    public Navigator(ILogger logger, IUserSettings userSettings)
    {
        this.logger = logger;
        this.userSettings = userSettings;
    }

    public bool TryNavigate(Uri uri)
    {
        if (!IsWebAddress(uri))
        {
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to open '{uri}'.", uri);
            return false;
        }
    }

    /// <summary>
    /// Only absolute http and https addresses are opened; another scheme, such as "file:", could
    /// start a local program.
    /// </summary>
    private static bool IsWebAddress(Uri uri)
    {
        return uri is { IsAbsoluteUri: true } && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// A repository's ssh form, git@host:org/repo.git, opens as its https address,
    /// https://host/org/repo.git.
    /// </summary>
    public bool TryNavigate(string url)
    {
        return Uri.TryCreate(url == null ? null : Regex.Replace(url, @"^[\w.-]+@([^/:]+):", "https://$1/"), UriKind.Absolute, out var uri) && TryNavigate(uri);
    }

    /// <summary>
    /// An absolute address is opened as it is; any other path is resolved against the site.
    /// </summary>
    public bool TryNavigateToDatadog(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        if (Uri.TryCreate(path, UriKind.Absolute, out var uri))
        {
            return TryNavigate(uri);
        }

        var site = string.IsNullOrEmpty(userSettings.DefaultURL) ? Consts.DefaultURL : userSettings.DefaultURL;
        return Uri.TryCreate(new Uri(site.TrimEnd('/') + "/"), path.TrimStart('/'), out uri) && TryNavigate(uri);
    }

    public bool TryNavigateToService(string service)
    {
        return !string.IsNullOrEmpty(service) && TryNavigateToDatadog("apm/services/" + Uri.EscapeDataString(service));
    }

    /// <summary>
    /// The commit's page on the repository host, e.g. https://host/org/repo/commit/sha for the remote
    /// https://host/org/repo.git or git@host:org/repo.git.
    /// </summary>
    public bool TryNavigateToCommit(string repositoryUrl, string commit)
    {
        if (string.IsNullOrEmpty(repositoryUrl) || string.IsNullOrEmpty(commit))
        {
            return false;
        }

        var repository = repositoryUrl.EndsWith(".git", StringComparison.OrdinalIgnoreCase) ? repositoryUrl.Substring(0, repositoryUrl.Length - 4) : repositoryUrl;
        return TryNavigate(repository.TrimEnd('/') + "/commit/" + commit);
    }
}
