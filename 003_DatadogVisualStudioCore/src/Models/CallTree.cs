namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// Builds the call tree of one function of a profile: the functions it calls (callees) or the
/// chains of functions that call it (callers), each merged by function over the whole flame graph.
/// </summary>
public static class CallTree
{
    public static IReadOnlyCollection<Frame> Create(Profile profile, string key, bool isCaller)
    {
        // Each outermost call of the function, with the frames above it from the flame graph's root
        // down to its parent. Calls nested in another call of the same function are already counted.
        var calls = new List<(Frame Frame, List<Frame> Ancestors)>();
        FindCalls(profile, profile.FlameGraph, key, new List<Frame>(), calls);

        if (calls.Count == 0)
        {
            return Array.Empty<Frame>();
        }

        var root = new Frame
        {
            Key = calls[0].Frame.Key,
            TotalValue = calls.Sum(call => call.Frame.TotalValue),
            IsVisible = true,
        };

        root.Frames = isCaller
            ? MergeCallers(profile, root, calls.Select(call => (call.Ancestors, call.Ancestors.Count, call.Frame.TotalValue)))
            : MergeCallees(profile, root, calls.Select(call => call.Frame));

        // Each frame's share of the function's whole time, which the call-tree grids show.
        foreach (var frame in root.Flatten())
        {
            frame.Percentage = 100.0 * frame.TotalValue / root.TotalValue;
        }

        return new[] { root };
    }

    private static void FindCalls(Profile profile, Frame frame, string key, List<Frame> ancestors, List<(Frame, List<Frame>)> calls)
    {
        foreach (var child in frame.Frames)
        {
            if (profile.UniqueFrameKey(child) == key)
            {
                // The flame graph's root has no function, so it is no caller.
                calls.Add((child, ancestors.Append(frame).Skip(1).ToList()));
                continue;
            }

            ancestors.Add(frame);
            FindCalls(profile, child, key, ancestors, calls);
            ancestors.RemoveAt(ancestors.Count - 1);
        }
    }

    private static List<Frame> MergeCallees(Profile profile, Frame parent, IEnumerable<Frame> frames)
    {
        return frames.SelectMany(frame => frame.Frames)
                     .GroupBy(profile.UniqueFrameKey)
                     .Select(group =>
                     {
                         var node = CreateNode(parent, group.First().Key, group.Sum(frame => frame.TotalValue));
                         node.Frames = MergeCallees(profile, node, group);
                         return node;
                     })
                     .OrderByDescending(node => node.TotalValue)
                     .ToList();
    }

    /// <summary>
    /// Each path is the chain of callers of one call, read from its end; the value is that call's.
    /// </summary>
    private static List<Frame> MergeCallers(Profile profile, Frame parent, IEnumerable<(List<Frame> Path, int Length, long Value)> paths)
    {
        return paths.Where(path => path.Length > 0)
                    .GroupBy(path => profile.UniqueFrameKey(path.Path[path.Length - 1]))
                    .Select(group =>
                    {
                        var node = CreateNode(parent, group.First().Path[group.First().Length - 1].Key, group.Sum(path => path.Value));
                        node.Frames = MergeCallers(profile, node, group.Select(path => (path.Path, path.Length - 1, path.Value)));
                        return node;
                    })
                    .OrderByDescending(node => node.TotalValue)
                    .ToList();
    }

    private static Frame CreateNode(Frame parent, int key, long totalValue)
    {
        return new Frame
        {
            Key = key,
            TotalValue = totalValue,
            Parent = parent,
            Level = parent.Level + 1,
        };
    }
}
