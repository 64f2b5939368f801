/*
 * Makes one asynchronous attempt to map a code insight target, given a Git repository.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Core.CodeInsights;

public interface ITargetMapper
{
    Task TryMapTargetAsync(
        CodeInsightTarget target,
        IGitRepository repo);
}
