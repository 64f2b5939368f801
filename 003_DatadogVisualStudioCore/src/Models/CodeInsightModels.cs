/*
 * Places and filters code insights: visibility bit flags, a scope, and bit flags naming insight
 * categories to exclude.
 */
namespace Datadog.VisualStudio.Core.Models;

[Flags]
public enum CodeInsightVisibility
{
    None = 0,
    Editor = 1,
    CodeLens = 2,
    ToolWindow = 4,
    /// <summary>
    /// Default is 7, the sum of Editor 1, CodeLens 2 and ToolWindow 4, so every surface is set.
    /// </summary>
    Default = 7
}

public enum CodeInsightScope
{
    None = 0,
    EntireSolution = 1,
    CurrentDocument = 2
}

[Flags]
public enum CodeInsightsExclusionList
{
    None = 0,
    // User Actions
    Dismissed = 1 << 0,
    // Issues Categories
    ErrorTracking = 1 << 1,
    FlakyTests = 1 << 2,
    [Obsolete]
    Profiling = 1 << 3,
    Vulnerability = 1 << 4, // SCA
    [Obsolete]
    Performance = 1 << 5,
    [Obsolete]
    Reliability = 1 << 6,
    [Obsolete]
    Security = 1 << 7,
    // FileScan Priority
    HighPriority = 1 << 8,
    MediumPriority = 1 << 9,
    LowPriority = 1 << 10,
    CodeVulnerability = 1 << 11, // SAST
    LibraryVulnerability = 1 << 12, // SCA

    Default = Dismissed
}
