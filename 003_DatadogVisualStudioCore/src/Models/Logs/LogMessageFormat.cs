namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The message template of a log statement: text fragments and placeholders. Two formats with the
/// same elements are equal, so a statement seen twice is collected once.
/// </summary>
public sealed class LogMessageFormat : IEquatable<LogMessageFormat>
{
    public LogMessageFormat(IEnumerable<ILogMessageElement> elements)
    {
        Elements = elements.ToList();
    }

    public IReadOnlyCollection<ILogMessageElement> Elements { get; }

    /// <summary>
    /// The text fragments, trimmed, without the blank ones.
    /// </summary>
    public IEnumerable<string> TextFragments() =>
        Elements.OfType<TextFragment>()
                .Select(fragment => fragment.Text?.Trim())
                .Where(text => !string.IsNullOrEmpty(text));

    public bool Equals(LogMessageFormat other) => other != null && Elements.SequenceEqual(other.Elements);

    public override bool Equals(object obj) => Equals(obj as LogMessageFormat);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        foreach (var element in Elements)
        {
            hash.Add(element);
        }

        return hash.ToHashCode();
    }
}
