/*
 * Splits pattern text into a LogPatternFormat, a sequence of plain text fragments and wildcard
 * elements taken from "[wildcard]…[/wildcard]" markers. ParseLogPattern walks the text from a
 * moving index. At each step it asks FindFirstWildcard for the next marker and gets back the
 * marker's inner value and an inclusive range spanning both tokens. Text outside markers becomes
 * TextFragments. IntRange guards the range bounds.
 */
using System;
using System.Collections.Generic;
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Logs.Impl
{
    public static class LogPatternUtil
    {
        private const string OPEN_TOKEN = "[wildcard]";
        private const string CLOSE_TOKEN = "[/wildcard]";
        public static LogPatternFormat ParseLogPattern(string text)
        {
            // Null, empty or whitespace-only text yields null, not an empty format.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var index = 0;
            var list = new List<ILogMessageElement>();

            while (index < text.Length)
            {
                var info = FindFirstWildcard(text, index);

                if (info != null)
                {
                    // Text before a marker is added only when it is non-empty, so adjacent markers
                    // produce no empty fragments.
                    if (info.Range.Start > index)
                    {
                        list.Add(new TextFragment(text.Substring(index, info.Range.Start - index)));
                    }

                    list.Add(info.Element);
                    index = info.Range.End + 1; // Move index past the closing token
                }
                else
                {
                    // Add the rest of the text
                    list.Add(new TextFragment(text.Substring(index)));
                    break;
                }
            }

            return list.Count > 0 ? new LogPatternFormat(list) : null;
        }

        /// <summary>
        /// Returns null when no opening token is found at or after startIndex. It also returns null
        /// when no closing token follows, because IndexOf then gives -1, which is below openIndex.
        /// </summary>
        public static WildcardInfo FindFirstWildcard(string text, int startIndex = 0)
        {
            var openIndex = text.IndexOf(OPEN_TOKEN, startIndex);
            if (openIndex < 0)
            {
                return null;
            }

            // Nesting is not tracked, so "[wildcard]a[wildcard]b[/wildcard]" gives the value
            // "a[wildcard]b".
            var closeIndex = text.IndexOf(CLOSE_TOKEN, openIndex + OPEN_TOKEN.Length);
            if (closeIndex < openIndex)
            {
                return null;
            }

            // For "id [wildcard]42[/wildcard]!", the open token is at 3, the value "42" starts at
            // 13, the close token is at 15, and the range is 3..25.
            var valueStart = openIndex + OPEN_TOKEN.Length;
            var valueLength = closeIndex - valueStart;

            return new WildcardInfo(
                new WildcardElement(text.Substring(valueStart, valueLength)),
                new IntRange(openIndex, closeIndex + CLOSE_TOKEN.Length - 1)
            );
        }

        /// <summary>
        /// Pairs a wildcard element with the inclusive character range of its whole marker.
        /// </summary>
        public class WildcardInfo
        {
            public WildcardInfo(WildcardElement element, IntRange range)
            {
                Element = element;
                Range = range;
            }

            public WildcardElement Element { get; }
            public IntRange Range { get; }
        }
    }

    /// <summary>
    /// Inclusive range; the constructor throws ArgumentException when End is below Start.
    /// </summary>
    public class IntRange
    {
        public int Start { get; }
        public int End { get; }

        public IntRange(int start, int end)
        {
            if (end < start)
            {
                throw new ArgumentException("End must be greater than or equal to Start.");
            }
            Start = start;
            End = end;
        }
    }
}
