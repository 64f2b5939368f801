/*
 * Measures how unlike two strings are. Distance counts the fewest single-character insertions,
 * deletions and substitutions needed to turn one string into the other, keeping only one row of
 * the edit table. Affinity divides that count by the longer length, so 0 means equal and larger
 * values mean less alike.
 */
using System;

namespace Datadog.VisualStudio.Core.Extensions;

public static class Levenshtein
{
    public static double Affinity(string left, string right)
    {
        // For example, "cat" and "cut" give 1 / 3 ≈ 0.33, and two empty strings divide zero by
        // zero, giving NaN.
        return (double)Distance(left, right) / Math.Max(left.Length, right.Length);
    }

    /// <summary>
    /// Calculates the Levenshtein distance between two strings.
    /// </summary>
    public static int Distance(string value1, string value2)
    {
        // An empty second string costs one deletion per character, while an empty first string
        // skips the outer loop and returns value2.Length.
        if (value2.Length == 0)
        {
            return value1.Length;
        }

        var cost = new int[value2.Length];

        for (var i = 0; i < cost.Length; i++)
        {
            cost[i] = i + 1;
        }

        for (var i = 0; i < value1.Length; i++)
        {
            var last = i;
            var value = i;
            char char1 = value1[i];

            for (var j = 0; j < value2.Length; j++)
            {
                // last holds the previous row's diagonal, value the entry to the left, and cost[j]
                // the entry above; a mismatch takes the smallest of the three plus one.
                var current = last;
                last = cost[j];

                if (char1 != value2[j])
                {
                    if (value < current)
                    {
                        current = value;
                    }

                    if (last < current)
                    {
                        current = last;
                    }

                    current++;
                }

                cost[j] = current;
                value = current;
            }
        }

        return cost[cost.Length - 1];
    }
}
