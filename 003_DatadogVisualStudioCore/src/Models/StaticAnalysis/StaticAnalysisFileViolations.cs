/*
 * Groups one file's static analysis violations with its project; HasViolations is true only with
 * non-empty names and at least one violation, and false when Violations is null.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public record StaticAnalysisFileViolations
{
    public string FileName { get; set; }

    public string ProjectName { get; set; }

    public IReadOnlyCollection<StaticAnalysisViolation> Violations { get; set; }

    public bool HasViolations =>
        !string.IsNullOrEmpty(FileName)
        && !string.IsNullOrEmpty(ProjectName)
        && Violations?.Count > 0;
}
