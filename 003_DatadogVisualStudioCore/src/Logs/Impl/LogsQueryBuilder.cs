/*
 * Builds log search queries as text. The first Build chains service, env, status, logger name and
 * quoted message-fragment filters, then hands the text to BuildQueryString. BuildQueryString wraps
 * it into URL parameters with the timeframe. The second Build returns a raw query: status:*, env
 * and quoted services, then an OR of parenthesized groups of quoted fragments. Each builder comes
 * from StringBuilderCache and is given back through GetStringAndRelease.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Util;

namespace Datadog.VisualStudio.Core.Logs.Impl
{
    public static class LogsQueryBuilder
    {
        public static string Build(string environment, IReadOnlyList<string> services, string logLevel, LogMessageFormat messageFormat, string loggerName,
            Timeframe timeframe)
        {
            var builder = StringBuilderCache.Acquire(StringBuilderCache.MaxBuilderSize);

            // One service gives "service:a "; several give "service:(a OR b) ". Names are left
            // unquoted here, unlike in the other Build.
            if (services.Count == 1)
            {
                builder.AppendFormat("service:{0} ", services[0]);
            }
            else if (services.Count > 1)
            {
                builder.Append("service:(");
                for (var i = 0; i < services.Count; i++)
                {
                    builder.Append(services[i]);

                    if (i < services.Count - 1)
                    {
                        builder.Append(" OR ");
                    }
                }

                builder.Append(") ");
            }

            if (!string.IsNullOrEmpty(environment))
            {
                builder.AppendFormat("env:{0} ", environment);
            }

            if (!string.IsNullOrEmpty(logLevel))
            {
                builder.AppendFormat("status:{0} ", logLevel);
            }

            if (!string.IsNullOrEmpty(loggerName))
            {
                builder.AppendFormat("@logger.name:\"{0}\" ", loggerName);
            }

            // Each text fragment of the format is quoted and escaped, then space-joined after the
            // other filters.
            var messageTokens = messageFormat.TextFragments().Select(Quote).ToList();
            if (messageTokens is { Count: > 0 })
            {
                builder.Append(string.Join(" ", messageTokens));
            }

            return BuildQueryString(StringBuilderCache.GetStringAndRelease(builder), timeframe);
        }

        /// <summary>
        /// Only the query value is URL-encoded; viz and the other values are inserted as given.
        /// </summary>
        public static string BuildQueryString(string query, Timeframe timeframe, string viz = "stream")
        {
            // from_ts and to_ts are Unix milliseconds. new DateTimeOffset(DateTime) reads a Local
            // or Unspecified Kind with the local offset.
            var parameters = new Dictionary<string, string>
            {
                { "query", WebUtility.UrlEncode(query) },
                { "cols", "host,service" },
                { "stream_sort", "time,desc" },
                { "viz", viz },
                { "live", "true" },
                { "from_ts", new DateTimeOffset(timeframe.Start).ToUnixTimeMilliseconds().ToString() },
                { "to_ts", new DateTimeOffset(timeframe.End).ToUnixTimeMilliseconds().ToString() },
            };

            return string.Join("&", parameters.Select(kvp => $"{kvp.Key}={kvp.Value}"));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null list; null or empty services add no service
        /// filter.
        /// </summary>
        public static string Build(IReadOnlyList<IReadOnlyList<string>> logMessageFormats, string environment, IReadOnlyCollection<string> services)
        {
            if (logMessageFormats == null)
            {
                throw new ArgumentNullException(nameof(logMessageFormats));
            }

            var builder = StringBuilderCache.Acquire(StringBuilderCache.MaxBuilderSize);

            builder.Append("status:* ");

            if (!string.IsNullOrEmpty(environment))
            {
                builder.AppendFormat("env:{0} ", environment);
            }

            if (services != null && services.Count > 0)
            {
                // Services are wrapped in double quotes, so "a" and "b" become service:("a" OR
                // "b").
                builder.AppendFormat("service:({0}) ", string.Join(" OR ", services.Select(s => $"\"{s}\"")));
            }

            builder.Append("(");

            var appended = false;
            for (var i = 0; i < logMessageFormats.Count; i++)
            {
                var format = logMessageFormats[i];

                // Null or empty groups are skipped and add no OR separator.
                if (format == null || format.Count == 0)
                {
                    continue;
                }

                if (appended)
                {
                    builder.Append(" OR ");
                }

                // For [["Error", "at x"], ["Timeout"]], this yields (("Error" "at x") OR
                // ("Timeout")).
                builder.AppendFormat("({0})", string.Join(" ", format.Select(Quote)));
                appended = true;
            }

            // With no clause appended, the opening "(" and the space before it are taken back, so no
            // empty "()" is left.
            if (appended)
            {
                builder.Append(")");
            }
            else
            {
                builder.Length -= 2;
            }

            return StringBuilderCache.GetStringAndRelease(builder);
        }

        /// <summary>
        /// A fragment as a quoted phrase; a backslash or double quote inside it is escaped with a
        /// backslash, so it cannot end the phrase.
        /// </summary>
        private static string Quote(string fragment) => $"\"{fragment.Replace("\\", "\\\\").Replace("\"", "\\\"")}\"";
    }
}
