using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Datadog.VisualStudio.Core.Models.StaticAnalysis;

public record StaticAnalysisScan
{
    private int totalErrors;
    private int totalIssues;
    private int totalAnalyzedFiles;
    private int totalFilesWithViolations;

    private int totalWarnings;
    private int totalCritical;

    private readonly List<StaticAnalysisFileViolations> _violations = new();

    /// <summary>
    /// Utilization is the share of the processors the scan may use, at least one; for example 0.5
    /// on 8 processors gives a concurrency limit of 4.
    /// </summary>
    public StaticAnalysisScan(double utilization, int totalAnalyzableFiles, CancellationToken cancellationToken)
    {
        ConcurrencyLimit = Math.Max(1, (int)(Environment.ProcessorCount * utilization));
        TotalAnalyzableFiles = totalAnalyzableFiles;
        TotalProgressUpdates = 10;
        CancellationToken = cancellationToken;
    }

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
        lock (_violations)
        {
            _violations.Add(new StaticAnalysisFileViolations
            {
                FileName = fileName, Violations = violations, ProjectName = projectName
            });
        }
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

    /// <summary>
    /// Critical and error violations count as critical.
    /// </summary>
    public int TotalCritical => totalCritical;

    public int TotalWarnings => totalWarnings;

    /// <summary>
    /// Counts the critical and warning violations of the collected files and returns the files. A
    /// file that cannot be counted is reported to onError and left out of the counts.
    /// </summary>
    public List<StaticAnalysisFileViolations> CalculateMetrics(Action<Exception> onError)
    {
        totalCritical = 0;
        totalWarnings = 0;
        foreach (var file in _violations)
        {
            try
            {
                totalCritical += file.Violations.Count(violation => violation.Priority <= 1);
                totalWarnings += file.Violations.Count(violation => violation.Priority == 2);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }

        return _violations;
    }

    /// <summary>
    /// One line for the status bar, such as "Static code analysis found 3 issues (1 critical, 2
    /// warnings) in 2 of 10 files."
    /// </summary>
    public string GetSummary()
    {
        var summary = $"Static code analysis found {TotalIssues} issues ({TotalCritical} critical, {TotalWarnings} warnings) in {TotalFilesWithIssues} of {TotalAnalyzedFiles} files.";
        return TotalErrors > 0 ? $"{summary} {TotalErrors} files could not be analyzed." : summary;
    }
}
