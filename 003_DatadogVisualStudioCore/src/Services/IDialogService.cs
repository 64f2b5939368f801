using Datadog.VisualStudio.Core.StaticAnalysis;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Icon shown in a message dialog; None means no icon.
/// </summary>
public enum DialogIcon
{
    None,
    Critical,
    Query,
    Warning,
    Info,
}

public interface IDialogService
{
    DialogResult ShowDialog(string message, DialogIcon icon);

    DialogResult ShowConfirmation(string message);

    DialogResult ShowError(string message);
    /// <summary>
    /// Returns the selected path through filePath; filter and defaultExt are optional.
    /// </summary>
    DialogResult ShowOpenFileDialog(out string filePath, bool checkFileExists = true, bool checkPathExists = true, string filter = null, string defaultExt = null);

    /// <summary>
    /// True when a solution is open and the static analyzer is ready with rules to scan it;
    /// otherwise tells the user why not and returns false.
    /// </summary>
    Task<bool> CheckStaticAnalyzerStatusAsync(IVisualStudioService visualStudio, IStaticAnalysisManager manager);
}
