/*
 * Fetches code insights, either one by its id or all for a host environment, timeframe and list of
 * services. A second query adds a file name and reads cached results.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.CodeInsights;

public interface ICodeInsightsProvider
{
    Task<CodeInsight> GetCodeInsightAsync(string codeInsightId);

    Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsAsync(
        HostEnvironment environment,
        Timeframe timeframe,
        IReadOnlyCollection<string> services);

    Task<IReadOnlyCollection<CodeInsight>> GetCachedCodeInsightsAsync(
        string fileName,
        HostEnvironment environment,
        Timeframe timeframe,
        IReadOnlyCollection<string> services);
}
