namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// Source location is used to identify
/// the position of a symbol within the solution.
/// </summary>
public record SourceLocation
{
    /// <summary>
    /// Line number
    /// Null value indicates to navigate to the file
    /// </summary>
    public int? Line { get; set; } = null;

    /// <summary>
    /// Absolute path of the local file
    /// </summary>
    public string FilePath { get; set; } = null;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceLocation"/> class.
    /// </summary>
    public SourceLocation()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceLocation"/> class.
    /// </summary>
    /// <param name="filePath"></param>
    public SourceLocation(string filePath) => this.FilePath = filePath;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceLocation"/> class.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="line"></param>
    public SourceLocation(string filePath, int? line)
    {
        // A null line means the location targets the whole file. Lifted comparisons with a null
        // int? are false, so IsInSpan returns false for such a location whatever span is given.
        this.Line = line;
        // IsInSpan matches this path with exact, case-sensitive string equality, so both sides
        // need the same form, casing and separators.
        this.FilePath = filePath;
    }

    /// <summary>
    /// Identifies whether this source location is within the
    /// defined starting and ending source location / position within a symbol.
    /// </summary>
    /// <param name="absoluteFilePath">Absolute file path</param>
    /// <param name="startLine">Starting line number</param>
    /// <param name="endLine">Ending line number</param>
    /// <returns>true when is within the line span, otherwise false.</returns>
    public bool IsInSpan(string absoluteFilePath, int startLine, int endLine) => this.FilePath == absoluteFilePath
        && startLine <= Line
        && Line <= endLine;
}
