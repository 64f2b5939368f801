/*
 * One suggested fix for a violation: its description and its edits.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public class StaticAnalysisViolationFix
{
    public string Description { get; set; }

    public List<StaticAnalysisViolationFixEdit> Edits { get; set; }
}
