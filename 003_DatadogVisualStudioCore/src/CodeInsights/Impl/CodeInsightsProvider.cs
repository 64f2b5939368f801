/*
 * Fetches code insights from Datadog through a secured client that is created for each call and
 * disposed when the call ends. Before a request is sent, each repository's metadata gets workspace
 * roots taken from the solution files open in Visual Studio. Any non-empty result is then handed
 * to the mapper. There are three entry points: one insight by id, all insights for an environment,
 * timeframe and services across the active repositories, and the insights for a single file. The
 * per-file path runs through a cache policy and sends only the one repository that contains the
 * file. A failed workspace-root lookup is logged and reported to telemetry, and the request still
 * goes ahead.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Util;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Registry;

namespace Datadog.VisualStudio.Core.CodeInsights.Impl;

public class CodeInsightsProvider(
    ILogger logger,
    IGitService git,
    IFileSystem fileSystem,
    ITelemetryClient telemetry,
    ICodeInsightsMapper mapper,
    IVisualStudioService visualStudio,
    IReadOnlyPolicyRegistry<string> policyRegistry,
    IDatadogClientFactory clientFactory) : ICodeInsightsProvider
{
    /// <summary>
    /// Resolved once at construction from the policy registry under the code-insights cache name,
    /// and shared by every cached lookup on this instance.
    /// </summary>
    private readonly IAsyncPolicy cachePolicy = policyRegistry.Get<IAsyncPolicy>(PolicyNames.CodeInsightsAsyncCache);

    public async Task<CodeInsight> GetCodeInsightAsync(string codeInsightId)
    {
        Ensure.NotEmpty(codeInsightId, nameof(GetCodeInsightAsync));
        logger.LogTrace("Getting code insight '{0}'.", codeInsightId);

        using var client = clientFactory.CreateSecuredClient();
        var codeInsight = await client.GetCodeInsightAsync(codeInsightId);

        if (codeInsight != null)
        {
            // The single insight is wrapped in a collection so that it goes through the same batch
            // mapping API as the list results.
            await mapper.TryMapAsync([codeInsight]);
        }

        return codeInsight;
    }

    public async Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsAsync(
        HostEnvironment environment, Timeframe timeframe, IReadOnlyCollection<string> services)
    {
        Ensure.NotNull(timeframe, nameof(GetCodeInsightsAsync));
        Ensure.NotNull(environment, nameof(GetCodeInsightsAsync));
        Ensure.NotEmpty(environment.Slug, nameof(GetCodeInsightsAsync));

        var repos = git.GetActiveRepositoriesMetadata();

        // Workspace roots are filled in only when there are repositories, but the repository list
        // is still passed to the request even when it is null or empty.
        if (repos != null && repos.Count > 0)
        {
            await GetWorkspaceRootsAsync(repos);
        }

        using var client = clientFactory.CreateSecuredClient();
        var codeInsights = await client.GetCodeInsightsAsync(
            new GetCodeInsightsRequest(timeframe, environment, services, repos));

        // A null or empty result skips mapping and is returned as it is, so callers may receive
        // null.
        if (codeInsights?.Count > 0)
        {
            await mapper.TryMapAsync(codeInsights);
        }

        return codeInsights;
    }

    public async Task<IReadOnlyCollection<CodeInsight>> GetCachedCodeInsightsAsync(
        string filePath, HostEnvironment environment, Timeframe timeframe, IReadOnlyCollection<string> services)
    {
        Ensure.NotEmpty(filePath, nameof(GetCachedCodeInsightsAsync));
        Ensure.NotNull(timeframe, nameof(GetCachedCodeInsightsAsync));
        Ensure.NotNull(environment, nameof(GetCachedCodeInsightsAsync));
        Ensure.NotEmpty(environment.Slug, nameof(GetCachedCodeInsightsAsync));

        // The parts are joined with no separators, and only the service names are comma-joined.
        // For example, a file path, then "prod", then the start and end, then "a,b". The services
        // list must not be null, because string.Join throws on null.
        var cacheKey = filePath + environment.Slug + timeframe.Start + timeframe.End + string.Join(",", services);
        // The private overload runs only on a cache miss.
        var codeInsights = await cachePolicy.ExecuteAsync(
                           _ => GetCodeInsightsAsync(filePath, environment, timeframe, services), new Context(cacheKey));

        // Mapping runs on every call, including cache hits, so cached insight objects are mapped
        // again each time.
        if (codeInsights?.Count > 0)
        {
            await mapper.TryMapAsync(codeInsights);
        }

        return codeInsights;
    }

    private async Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsAsync(
        string filePath, HostEnvironment environment, Timeframe timeframe, IReadOnlyCollection<string> services)
    {
        var repos = git.GetActiveRepositoriesMetadata();
        // The first repository whose folder contains the file wins, compared case-insensitively.
        // With nested repositories, list order decides which one is used.
        var repo = repos?.FirstOrDefault(candidate => filePath.StartsWith(candidate.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));

        if (repo == null)
        {
            // An empty array is returned rather than null, so the caller's Count check simply
            // skips mapping.
            return Array.Empty<CodeInsight>();
        }

        await GetWorkspaceRootsAsync([repo]);
        // Strips the repository folder and its separator, then uses forward slashes. For example,
        // repo "C:\src\app" has length 10, so Substring(11) of "C:\src\app\Lib\Foo.cs" gives
        // "Lib\Foo.cs", which becomes "Lib/Foo.cs".
        var filePathRelativeToRepositoryPath = filePath.Substring(repo.Path.Length + 1).Replace("\\", "/");

        using var client = clientFactory.CreateSecuredClient();
        return await client.GetFileCodeInsightsAsync(new GetFileCodeInsightsRequest(
            filePathRelativeToRepositoryPath, timeframe, environment, services, repo));
    }

    /// <summary>
    /// Sets WorkspaceRoots in place on the given metadata objects, which are the same instances
    /// that are later sent in the request.
    /// </summary>
    private async Task GetWorkspaceRootsAsync(IReadOnlyCollection<RepositoryMetadata> repos)
    {
        try
        {
            var solutionFiles = await visualStudio.GetSolutionFilesAsync();

            if (solutionFiles == null || solutionFiles.Count == 0)
            {
                return;
            }

            // Reduces the solution file paths to the directories they share, and these directories
            // are then matched against each repository.
            var commonDirectories = fileSystem.GetCommonDirectories(solutionFiles);

            foreach (var repo in repos)
            {
                if (string.IsNullOrEmpty(repo.Path))
                {
                    continue;
                }

                // Keeps only directories strictly inside the repository, because the repository
                // path must be followed by a separator, and stores them repo-relative with forward
                // slashes. For example, "C:\src\app\services" becomes "services".
                repo.WorkspaceRoots = commonDirectories
                                      .Where(
                                          dir => dir != null &&
                                                 dir.StartsWith(repo.Path + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                      .Select(
                                          dir => dir.Substring(repo.Path.Length + 1)
                                                    .Replace("\\", "/")).ToList();
            }
        }
        catch (Exception ex)
        {
            // The exception is swallowed, so repositories processed before the failure keep their
            // new roots and the rest keep their old ones.
            logger.LogError(ex, "Failed to find workspace roots");
            telemetry.AddError("Code Insights", "Failed to find workspace roots", ex);
        }
    }
}
