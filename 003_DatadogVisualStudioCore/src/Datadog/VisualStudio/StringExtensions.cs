/*
 * String helpers for UTF-8 Base64 round trips, null-or-empty tests, finding the first meaningful
 * character or the indentation of a line, capitalizing one character and counting lines.
 */
using System;
using System.Text;

namespace Datadog.VisualStudio
{
    public static class StringExtensions
    {
        public static string ToBase64(this string text)
        {
            var bytesToEncode = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(bytesToEncode);
        }

        public static string FromBase64(this string base64)
        {
            // Throws FormatException if the input is not valid Base64.
            var plainTextBytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(plainTextBytes);
        }

        public static bool IsNullOrEmpty(this string? source)
        {
            return string.IsNullOrEmpty(source);
        }

        public static bool IsNotNullOrEmpty(this string? value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Basic char that can be ignore when we look for an actual code
        /// </summary>
        public static int FirstNonNoiseCharIndex(this string line)
        {
            var i = 0;

            if (line.Length > 0)
            {
                // Skips whitespace and opening braces, so "  { x" gives 4, and a line made only of
                // these gives its full length.
                while (i < line.Length && (char.IsWhiteSpace(line[i]) || line[i] == '{'))
                {
                    i++;
                }
            }

            return i;
        }

        public static int GetIndentationLength(this string? text)
        {
            var i = 0;

            if (string.IsNullOrEmpty(text))
                return i;

            while (i < text!.Length && char.IsWhiteSpace(text[i]))
            {
                i++;
            }

            return i;
        }

        public static string ToUpper(this string value, int index)
        {
            // An index at or past the end returns the input unchanged.
            if (string.IsNullOrEmpty(value) || value.Length <= index)
            {
                return value;
            }

            Span<char> charArray = value.ToCharArray();
            charArray[index] = char.ToUpper(charArray[index]);
            // Span<char>.ToString builds a new string from the characters rather than returning a
            // type name.
            return charArray.ToString();
        }

        public static int CountLines(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            // Non-empty text starts at one line, so a trailing newline adds an empty last line and
            // "a\n" counts 2.
            int lines = 1;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    lines++;
                }
                else if (text[i] == '\r')
                {
                    lines++;

                    // Handle \r\n as a single newline
                    if (i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        // Skips the \n of a \r\n pair, so "a\r\nb" counts 2 rather than 3.
                        i++;
                    }
                }
            }

            return lines;
        }

    }
}
