using System;
using System.Collections.Generic;
using System.Threading;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public record StaticAnalysisScan
{
    private int totalErrors;
    private int totalIssues;
    private int totalAnalyzedFiles;
    private int totalFilesWithViolations;

    private readonly List<StaticAnalysisFileViolations> _violations = new();

    public void IncrementErrors() => Interlocked.Increment(ref totalErrors);

    public void Collect(string fileName, string projectName, IReadOnlyCollection<StaticAnalysisViolation> violations)
    {
        // Every call counts as an analyzed file, even one with nothing to record, so
        // TotalAnalyzedFiles can exceed TotalFilesWithIssues.
        Interlocked.Increment(ref totalAnalyzedFiles);
        // Empty or null violations, or a missing file or project name, add no issues and no entry.
        if (violations is null || violations.Count is 0 || string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(fileName))
        {
            return;
        }

        Interlocked.Add(ref totalIssues, violations.Count);
        Interlocked.Increment(ref totalFilesWithViolations);
        _violations.Add(new StaticAnalysisFileViolations
        {
            FileName = fileName, Violations = violations, ProjectName = projectName
        });
    }

    public CancellationToken CancellationToken { get; set; }

    public int TotalProgressUpdates { get; set; }

    public int ConcurrencyLimit { get; set; }

    public string Message { get; set; }

    public int TotalAnalyzableFiles { get; set; }

    public int TotalIssues => totalIssues;

    public int TotalErrors => totalErrors;

    public int TotalAnalyzedFiles => totalAnalyzedFiles;

    public int TotalFilesWithIssues => totalFilesWithViolations;

    /// <summary>
    /// With 1000 analyzable files and 10 updates the interval is 100; 5 files over 10 updates
    /// floors to 0 and is raised to 1.
    /// </summary>
    public int UpdateInterval => Math.Max(TotalAnalyzableFiles / TotalProgressUpdates, 1);

    public List<StaticAnalysisFileViolations> Violations => _violations;
}
