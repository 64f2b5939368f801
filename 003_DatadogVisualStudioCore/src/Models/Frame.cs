/*
 * Tree node for hierarchical weighted data, with observable visibility and expansion state for a
 * view. Each node keeps its child frames and a link to its parent. Expand opens single-child
 * chains and lone non-leaf children automatically. Collapse closes and hides the whole subtree.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Datadog.VisualStudio.Core.Models;

public partial class Frame : ObservableObject
{
    public int Key { get; set; }

    [ObservableProperty]
    private bool isVisible;

    [ObservableProperty]
    private bool isExpanded;

    public long TotalValue { get; set; }
    /// <summary>
    /// Recomputed on every read: a total of 100 with children of 30 and 50 gives 20.
    /// </summary>
    public long SelfValue => TotalValue - Frames.Sum(n => n.TotalValue);
    public double Percentage { get; set; }

    public List<Frame> Frames { get; set; } = new List<Frame>();

    public int Level { get; set; }

    public Frame Parent { get; set; }

    public bool HasChildren => Frames.Any();
    public bool? CanGoToSource { get; set; }
    public bool IsEmpty => Frames.Count == 0;

    /// <summary>
    /// Yields this node before its descendants, depth first, in child order.
    /// </summary>
    public IEnumerable<Frame> Flatten()
    {
        yield return this;

        foreach (var child in Frames)
        {
            foreach (var descendant in child.Flatten())
            {
                yield return descendant;
            }
        }
    }

    public void Toggle()
    {
        if (IsExpanded)
        {
            Collapse(true);
        }
        else
        {
            Expand();
        }
    }

    /// <summary>
    /// The toolkit generates a ToggleCommand from this method, and its argument chooses the
    /// direction.
    /// </summary>
    [RelayCommand()]
    private void Toggle(bool isExpanded)
    {
        if (isExpanded)
        {
            Expand();
        }
        else
        {
            Collapse(true);
        }
    }

    public void Expand()
    {
        IsExpanded = true;
        IsVisible = true;

        // With exactly one child, that child is expanded, which also makes it visible, and the
        // chain continues down.
        if (Frames.Count == 1)
        {
            Frames[0].Expand();
            return;
        }

        var nonLeaves = Frames.Count(x => x.Frames.Any());

        if (Frames.Count > 1)
        {
            Frames.ForEach(x => x.IsVisible = true);

            // If exactly one visible child has children, it is expanded too.
            if (nonLeaves == 1)
            {
                Frames.First(x => x.Frames.Any())?.Expand();
            }
        }
    }

    /// <summary>
    /// Children are collapsed with the defaults, so every descendant is hidden. A root stays
    /// expanded and shows its direct children.
    /// </summary>
    public void Collapse(bool isVisible = false, bool isRoot = false)
    {
        IsExpanded = false;
        IsVisible = isVisible;

        foreach (var frame in Frames)
        {
            frame.Collapse();
        }

        if (isRoot)
        {
            IsExpanded = true;

            foreach (var frame in Frames)
            {
                frame.IsVisible = true;
            }
        }
    }
}
