using System;
using System.Text;

namespace Datadog.VisualStudio.Core.Util;

/// <summary>Provides a cached reusable instance of <see cref="StringBuilder"/> per thread.</summary>
public static class StringBuilderCache
{
    /// <summary>2x maximum max size of typical output.</summary>
    internal const int MaxBuilderSize = 360;

    /// <summary>Cached StringBuilder instance to avoid allocating a new builder for each use.</summary>
    /// <remarks>Cached per thread to support concurrent use.</remarks>
    [ThreadStatic]
    private static StringBuilder _cachedInstance;

    /// <summary>Get a StringBuilder for the specified capacity.</summary>
    /// <remarks>If a StringBuilder of an appropriate size is cached, it will be returned and the cache emptied.</remarks>
    public static StringBuilder Acquire(int capacity = StringBuilderCache.MaxBuilderSize)
    {
        StringBuilder sb;
        // A cached builder is reused only if the request is within MaxBuilderSize and fits its
        // capacity. Taking it empties the slot, so a nested Acquire on the same thread gets a
        // separate builder.
        if (capacity <= StringBuilderCache.MaxBuilderSize &&
            (sb = _cachedInstance) != null &&
            capacity <= sb.Capacity)
        {
            _cachedInstance = null;
            sb.Clear();
            return sb;
        }

        return new StringBuilder(capacity);
    }

    /// <summary>Returns the builder's content and places the builder in the cache if it is not too big.</summary>
    public static string GetStringAndRelease(StringBuilder sb)
    {
        // The text is read before Release, because the next Acquire clears the builder.
        string result = sb.ToString();
        Release(sb);
        return result;
    }

    /// <summary>Place the specified builder in the cache if it is not too big.</summary>
    public static void Release(StringBuilder sb)
    {
        // A null builder fails this comparison and is skipped. Builders grown past 360 are dropped
        // rather than kept for the thread.
        if (sb?.Capacity <= StringBuilderCache.MaxBuilderSize)
        {
            _cachedInstance = sb;
        }
    }
}
