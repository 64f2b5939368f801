namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// A piece of a log message or cluster template, as compared by the similarity score. Tokens are
/// records, so two tokens of the same kind and text are equal.
/// </summary>
public abstract record Token;

public record RegularText(string Text) : Token;

public record LogFormattingAnchor(string Text) : Token;

public record Wildcard(string Text) : Token;

public record Whitespace : Token
{
    public static readonly Whitespace Instance = new();

    private Whitespace()
    {
    }

    public static bool IsWhitespace(char c) => char.IsWhiteSpace(c);
}
