/*
 * Priorities take the values 0 to 4 in declared order, so Unknown is the default value and
 * Critical the largest.
 */
namespace Datadog.VisualStudio.Core.Models;

public enum CodeInsightPriority
{
    Unknown,
    Low,
    Medium,
    High,
    Critical,
}
