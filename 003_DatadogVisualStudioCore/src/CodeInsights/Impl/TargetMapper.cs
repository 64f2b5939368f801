/*
 * Resolves a code insight target to a source location. It first tries the member symbol, then
 * falls back to the file and line: the local file is used when the commit is missing or current,
 * and otherwise the source locator looks up that commit. At most ten commit lookups run at once
 * across all calls on this instance. Any failure clears the location and disables navigation.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.CodeInsights.Impl;

public class TargetMapper(ILogger logger, ISourceLocator sourceLocator, ISymbolLocator symbolLocator)
    : ITargetMapper
{
    private const int MaxConcurrentMappings = 10;
    /// <summary>
    /// Shared by every call on this mapper instance, so the limit applies across concurrent
    /// insights, not per call.
    /// </summary>
    private readonly SemaphoreSlim mappingThrottler = new(MaxConcurrentMappings);

    public async Task TryMapTargetAsync(CodeInsightTarget target, IGitRepository repo)
    {
        Ensure.NotNull(target, nameof(TryMapTargetAsync));
        Ensure.NotNull(repo, nameof(TryMapTargetAsync));

        try
        {
            if (!string.IsNullOrEmpty(target.Member))
            {
                target.Location = await symbolLocator.GetLocationAsync(target.Member);

                // If we successfully located the target using the symbol locator, we're done
                if (target.HasLocation)
                {
                    target.CanGoToTarget = true;
                    return;
                }
            }

            // Converts the one-based line to zero-based. For example, 5 becomes 4, and any value
            // of 1 or less becomes 0.
            var zeroBasedLineNumber = target.Line > 1 ? target.Line - 1 : (int?)0;

            // Without a commit or at the current commit the local file is used directly. Older
            // commits go through the throttled source locator.
            if (string.IsNullOrEmpty(target.Commit) || repo.IsCurrentCommit(target.Commit))
            {
                var filePath = repo.GetLocalFilePath(target.FilePath);
                target.Location = new SourceLocation(filePath, zeroBasedLineNumber);
            }
            else
            {
                // The slot is released in finally, so a lookup that throws does not permanently
                // reduce the available concurrency.
                await mappingThrottler.WaitAsync();

                try
                {
                    target.Location = await sourceLocator.GetLocationAsync(
                                          repo, target.Commit, target.FilePath, zeroBasedLineNumber);
                }
                finally
                {
                    mappingThrottler.Release();
                }
            }

            // Navigation is enabled only when one of the fallback paths actually produced a
            // location.
            target.CanGoToTarget = target.HasLocation;
        }
        catch (Exception ex)
        {
            // The location is reset, so a partial result from the symbol lookup is not kept after
            // a later step fails.
            target.Location = null;
            target.CanGoToTarget = false;
            const string message = "Failed to map code insight target. " +
                                   "Repository: '{RepositoryURL}', Commit: '{Commit}', File: '{FilePath}:{Line}'.";
            logger.LogError(ex, message, target.RepositoryURL, target.Commit, target.FilePath, target.Line);
        }
    }
}
