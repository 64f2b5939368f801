/*
 * Dismisses and restores code insights and returns the dismissed ones as a set of strings, with a
 * separate cleanup step.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

public interface IDismissedInsightsService
{
    Task<HashSet<string>> GetDismissedCodeInsightsAsync();
    Task DismissAsync(CodeInsight insight);
    Task RestoreAsync(CodeInsight insight);
    Task CleanupAsync();
}
