/*
 * Unit tests for joining many statements into one log search and for scoring a statement against a
 * cluster template. Format turns strings into text fragments and any other argument into the
 * shared placeholder, so the numbers passed only mark where placeholders go.
 */
using Datadog.VisualStudio.Core.Logs.Impl;
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Tests;

public class LogsTests
{
    private static LogMessageFormat Format(params object[] parts) =>
        new(parts.Select(part => part is string text ? new TextFragment(text) : (ILogMessageElement)Placeholder.Instance));

    [Fact]
    public void GroupsLogStatementsIntoOneQueryOfTheirPatterns()
    {
        // The two identical formats count as one entry, leaving three lines.
        var lines = new HashSet<LogLineInfo>
        {
            new() { MessageFormat = Format("Order ", 0, " placed by ", 1) },
            new() { MessageFormat = Format("Order ", 0, " placed by ", 1) },
            new() { MessageFormat = Format("Cache miss") },
            new() { MessageFormat = Format("Path \"C:\\temp\" missing") },
        };

        var query = LogsQueryBuilder.Build(lines.Select(line => line.MessageFormat.TextFragments().ToList()).ToList(), "prod", ["checkout", "cart"]);

        Assert.Equal(3, lines.Count);
        // One statement's fragments are trimmed and grouped in parentheses, and statements are
        // joined by OR. Quotes and backslashes are escaped inside the quoted phrase, so C:\temp
        // appears as C:\\temp.
        Assert.Equal("status:* env:prod service:(\"checkout\" OR \"cart\") ((\"Order\" \"placed by\") OR (\"Cache miss\") OR (\"Path \\\"C:\\\\temp\\\" missing\"))", query);
    }

    [Fact]
    public void MatchesALogStatementToTheClusterOfItsTemplate()
    {
        var statement = new LogMessageTokens(LogTokenizer.Tokenize(Format("Order ", 0, " placed by ", 1)));

        int Score(string template) => LogStatementSimilarity.ComputeSimilarityScore(
            statement, new ClusterTemplateTokens(LogTokenizer.Tokenize(LogPatternUtil.ParseLogPattern(template))));

        Assert.True(Score("Order [wildcard]*[/wildcard] placed by [wildcard]*[/wildcard]") > 0);
        Assert.Equal(0, Score("Payment [wildcard]*[/wildcard] refused"));
    }
}
