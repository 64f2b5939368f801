/*
 * Describes a log line's logger, level and framework, with message elements that are either
 * literal text or one shared placeholder.
 */
namespace Datadog.VisualStudio.Core.Models.Logs;

public sealed record LogLineInfo
{
    public string LoggerName { get; set; }

    public string LogLevel { get; set; }

    public string Framework { get; set; }

    public LogMessageFormat MessageFormat { get; set; }
}

public interface ILogMessageElement
{
}

public record TextFragment(string Text) : ILogMessageElement;

public record Placeholder : ILogMessageElement
{
    /// <summary>
    /// The private constructor makes this the only instance, so every placeholder is the same
    /// object.
    /// </summary>
    public static readonly Placeholder Instance = new();

    private Placeholder()
    {
    }
}
