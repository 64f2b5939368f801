/*
 * Breaks log patterns and log messages into token lists: text fragments split into words and
 * whitespace tokens, each placeholder becomes a "*" anchor, each wildcard keeps its content, and
 * any other element yields no tokens.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Logs.Impl;

public static class LogTokenizer
{
    public static List<Token> Tokenize(LogPatternFormat pattern)
    {
        return TokenizeElements(pattern.Elements);
    }

    public static List<Token> Tokenize(LogMessageFormat message)
    {
        return TokenizeElements(message.Elements);
    }

    private static List<Token> TokenizeElements(IReadOnlyCollection<ILogMessageElement> elements)
    {
        return elements.SelectMany(TokenizeElement).ToList();
    }

    private static List<Token> TokenizeElement(ILogMessageElement element)
    {
        return element switch
        {
            TextFragment textFragment => TokenizeStr(textFragment.Text),
            Placeholder => new List<Token> { new LogFormattingAnchor("*") },
            WildcardElement wildcardElement => new List<Token> { new Wildcard(wildcardElement.Content) },
            _ => new List<Token>()
        };
    }

    /// <summary>
    /// Example: "  ab c" gives Whitespace, RegularText("ab"), Whitespace, RegularText("c"); leading
    /// whitespace emits a token because the list starts empty.
    /// </summary>
    public static List<Token> TokenizeStr(string text)
    {
        var tokenized = new List<Token>();
        var wordStart = -1;

        for (var i = 0; i < text.Length; i++)
        {
            if (Whitespace.IsWhitespace(text[i]))
            {
                if (wordStart > -1)
                {
                    tokenized.Add(new RegularText(text.Substring(wordStart, i - wordStart)));

                    wordStart = -1;
                }

                // A run of whitespace collapses into one shared Whitespace token.
                if (tokenized.LastOrDefault() is not Whitespace)
                {
                    tokenized.Add(Whitespace.Instance);
                }

                continue;
            }

            if (wordStart < 0)
            {
                wordStart = i;
            }

            // The last word has no following whitespace to flush it, so it is emitted on the final
            // character.
            if (wordStart >= 0 && i == text.Length - 1)
            {
                tokenized.Add(new RegularText(text.Substring(wordStart, i - wordStart + 1)));
            }
        }

        return tokenized;
    }
}
