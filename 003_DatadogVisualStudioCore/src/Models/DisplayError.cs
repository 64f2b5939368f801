/*
 * Immutable error record whose six values are set only through the constructor and exposed through
 * read-only properties.
 */
namespace Datadog.VisualStudio.Core.Models;

public record DisplayError
{
    private readonly string errorCode;
    private readonly string description;
    private readonly string severity;
    private readonly string helpLink;
    private readonly int line;
    private readonly int column;

    /// <summary>
    /// Each argument goes straight into a readonly field, with no checks or defaults applied.
    /// </summary>
    public DisplayError(
        string errorCode,
        string description,
        string severity,
        string helpLink,
        int line,
        int column)
    {
        this.errorCode = errorCode;
        this.description = description;
        this.severity = severity;
        this.helpLink = helpLink;
        this.line = line;
        this.column = column;
    }

    public string ErrorCode => errorCode;

    public string Description => description;

    public string HelpLink => helpLink;

    public int Line => line;

    public int Column => column;

    public string Severity => severity;
}
