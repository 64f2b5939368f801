namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// Represents the information related to a Visual Studio solution item.
/// </summary>
public record SolutionItemInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SolutionItemInfo"/> class.
    /// </summary>
    /// <param name="fileName">Absolute source file path</param>
    /// <param name="projectName">Name of the project the source belongs to</param>
    public SolutionItemInfo(string fileName, string projectName)
    {
        // The parameter order is file name, then project name, which is the reverse of the
        // property order. Both are strings, so swapped positional arguments still compile.
        ProjectName = projectName;
        FileName = fileName;
    }

    /// <summary>
    /// Gets the name of the project the source belongs to.
    /// </summary>
    public string ProjectName { get; }

    /// <summary>
    /// Gets the absolute source file path.
    /// </summary>
    public string FileName { get; }
}
