/*
 * Holds a collection of code insights with loading and availability flags. It loads insights for
 * an environment, timeframe and set of services, optionally narrowed to one file, and queries them
 * by file, line range and visibility flags. Dismiss, restore, add, remap and update each act on
 * one insight or file.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.CodeInsights;

public interface ICodeInsightsManager
{
    bool IsLoading { get; }
    bool CanGetCodeInsights { get; }
    ICollection<CodeInsight> CodeInsights { get; }
    Task DismissCodeInsightAsync(CodeInsight insight);
    Task RestoreCodeInsightAsync(CodeInsight insight);
    Task<CodeInsight> GetCodeInsightAsync(string codeInsightId);

    Task UpdateCacheAsync(
        HostEnvironment environment,
        Timeframe timeframe,
        IReadOnlyCollection<string> services);

    Task UpdateCacheAsync(
        string filePath,
        HostEnvironment environment,
        Timeframe timeframe,
        IReadOnlyCollection<string> services);

    IReadOnlyCollection<CodeInsight> GetCodeInsights(string file, int startLine, int endLine, CodeInsightVisibility visibility);
    void AddCodeInsight(CodeInsight insight);
    Task RemapCodeInsightsAsync(string filePath);
    Task UpdateCodeInsightAsync(CodeInsight existingCodeInsight);
}
