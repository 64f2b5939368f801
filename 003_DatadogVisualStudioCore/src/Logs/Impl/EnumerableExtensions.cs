#nullable enable

using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Logs.Impl;

public static class EnumerableExtensions
{
    /// <summary>
    /// Yields overlapping windows of exactly size items, sliding by one. Example: 1,2,3,4 with size
    /// 3 gives [1,2,3] and [2,3,4]. Fewer than size items yields nothing.
    /// </summary>
    public static IEnumerable<List<T>> Windowed<T>(this IEnumerable<T> source, int size)
    {
        // Disposed when the iteration ends or the caller stops early, releasing what the source holds.
        using IEnumerator<T> enumerator = source.GetEnumerator();

        List<T> buffer = new List<T>(size);

        while (enumerator.MoveNext())
        {
            buffer.Add(enumerator.Current);

            if (buffer.Count == size)
            {
                // Copied because the buffer keeps changing after each yield.
                yield return new List<T>(buffer);

                buffer.RemoveAt(0);
            }
        }
    }
}
