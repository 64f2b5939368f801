namespace Datadog.VisualStudio.Core.Models.Logs;

/// <summary>
/// The tokens of a log statement's message format.
/// </summary>
public class LogMessageTokens
{
    public LogMessageTokens(List<Token> tokens)
    {
        Tokens = tokens;
    }

    public List<Token> Tokens { get; }
}
