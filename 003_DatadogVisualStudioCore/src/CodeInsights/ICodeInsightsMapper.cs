/*
 * Maps a batch of code insights asynchronously, as one attempt.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.CodeInsights;

public interface ICodeInsightsMapper
{
    Task TryMapAsync(IEnumerable<CodeInsight> codeInsights);
}
