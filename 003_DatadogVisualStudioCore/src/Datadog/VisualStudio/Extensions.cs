/*
 * Extension helpers for checking URLs, testing sequences for null or empty, discarding tasks,
 * guarding arguments and converting times to Unix epoch values or nanoseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Datadog.VisualStudio
{
    public static class Extensions
    {
        public static bool IsUri(this string uri)
        {
            // Only absolute http or https URIs pass, so a relative path or a file: URI returns
            // false.
            return !string.IsNullOrEmpty(uri) && Uri.TryCreate(uri, UriKind.Absolute, out var result) && (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            return collection == null || !collection.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Drops the task without awaiting it, so nothing here observes an exception it ends with.
        /// </summary>
        public static void Forget(this Task task)
        {
            // Intentionally left empty
        }

        public static T? ThrowIfNull<T>(this T argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }

            return argument;
        }

        public static long ToUnixTimeMilliseconds(this DateTime dateTime)
        {
            // A DateTime whose Kind is Local or Unspecified is offset by the local time zone.
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }

        public static double ToUnixTimeSeconds(this DateTime dateTime)
        {
            // Rounds the millisecond value, so 1,234 ms becomes 1.234 and then 1.
            return Math.Round(dateTime.ToUnixTimeMilliseconds() * 0.001);
        }

        public static double TotalNanoseconds(this TimeSpan time)
        {
            return time.TotalMilliseconds * 1000000;
        }
    }
}
