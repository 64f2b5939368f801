namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// A cluster template read into text fragments and wildcards.
/// </summary>
public class LogPatternFormat
{
    public LogPatternFormat(List<ILogMessageElement> elements)
    {
        Elements = elements;
    }

    public IReadOnlyCollection<ILogMessageElement> Elements { get; }
}
