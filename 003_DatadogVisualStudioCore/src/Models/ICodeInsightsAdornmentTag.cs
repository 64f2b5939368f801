/*
 * An adornment tag that carries a read-only collection of code insights.
 */
namespace Datadog.VisualStudio.Core.Models;

public interface ICodeInsightsAdornmentTag : IAdornmentTag
{
    IReadOnlyCollection<CodeInsight> CodeInsights { get; }
}
