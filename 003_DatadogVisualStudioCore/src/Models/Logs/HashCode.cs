/*
 * Builds a hash by folding each added item into a running value.
 */
using System;

namespace Datadog.VisualStudio.Core.Models.Logs;

internal class HashCode
{
    private int value = 17; // Initial prime number

    public void Add<T>(T value)
    {
        // Order matters: adding a then b gives (17*31+hash(a))*31+hash(b); a null item adds 0.
        this.value = this.value * 31 + (value?.GetHashCode() ?? 0);
    }

    public int ToHashCode()
    {
        return this.value;
    }
}
