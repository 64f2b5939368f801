/*
 * Holds one rule violation and turns it into a DisplayError. Priority ranks CRITICAL, ERROR,
 * WARNING and NOTICE as 0 to 3, and any other severity as 4.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public record StaticAnalysisViolation
{
    public string RuleName { get; set; }

    public string Message { get; set; }

    public string Severity { get; set; }

    public string Category { get; set; }

    public string HelpLink { get; set; }

    public StaticAnalysisPosition Start { get; set; }

    public StaticAnalysisPosition End { get; set; }

    public List<StaticAnalysisViolationFix> Fixes { get; set; }

    /// <summary>
    /// For sorting by priority.
    /// </summary>
    public int Priority => Severity switch
    {
        "CRITICAL" => 0,
        "ERROR" => 1,
        "WARNING" => 2,
        "NOTICE" => 3,
        _ => 4
    };

    public DisplayError ToError() => new(RuleName, Message, Severity, HelpLink, Start?.Line > 0 ? Start.Line - 1 : 0, Start?.Col > 0 ? Start.Col - 1 : 0);
}
