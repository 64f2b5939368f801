/*
 * Builds a function that scales a cluster's sampled event count up to the full event total and
 * rounds it to a power of ten, returning that step as well.
 */
using System;

namespace Datadog.VisualStudio.Core.Logs.Impl
{
    internal static class ClusterUtils
    {
        internal static Func<ulong, (double, double)> ClusterMatchCount(ulong numEvents, ulong numClusteredEvents)
        {
            return (clusterNumEvents) =>
            {
                var ratio = (double)(clusterNumEvents * numEvents) / numClusteredEvents;
                // The step is 10 to the power of the number of whole digits in the sampling ratio,
                // and it is at least 10. For example, with 1000 events, 100 clustered and a
                // cluster of 37, the ratio is 370 and the step is 100, so the result is (400,
                // 100).
                var orderOfMagnitude = Math.Max(Math.Floor(Math.Log10((double)numEvents / numClusteredEvents)), 0) + 1d;
                var denominator = Math.Pow(10, orderOfMagnitude);
                return (Math.Round(ratio / denominator) * denominator, denominator);
            };
        }
    }
}
