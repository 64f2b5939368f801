using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.Adornments;

/// <summary>
/// Base tagger that caches one adornment per span, re-keys the cache when the snapshot changes and
/// batches edit invalidations into a single TagsChanged.
/// </summary>
internal abstract class AbstractAdornmentTagger<TData, TAdornment> : ITagger<IntraTextAdornmentTag>
    where TAdornment : UIElement
{
#pragma warning disable CS0169
#pragma warning disable SA1306 // Field names should begin with lower-case letter
#pragma warning disable SA1310 // Field names should not contain underscore
    private const bool debug = false;
    /// <summary>
    /// The layout of SpaceAbove adornments: topSpace is their top space, and the other layout
    /// constants are passed as zero.
    /// </summary>
    private const int topSpace = 12;
    private const int baseline = 0;
    private const int textHeight = 0;
    private const int bottomSpace = 0;
#pragma warning restore SA1310 // Field names should not contain underscore
#pragma warning restore SA1306 // Field names should begin with lower-case letter
#pragma warning restore CS0169
    private readonly Comparer comparer = new();
    private readonly List<SnapshotSpan> invalidatedSpans = new();
    protected readonly IWpfTextView view;
    /// <summary>
    /// Cache keys are spans on Snapshot; AsyncUpdate re-keys them whenever the buffer moves on.
    /// </summary>
    private Dictionary<SnapshotSpan, TAdornment> adornmentCache = new();

    protected bool disposed;

    protected AbstractAdornmentTagger(IWpfTextView view)
    {
        this.view = view;
        this.view.TextBuffer.Changed += HandleBufferChanged;
        Snapshot = this.view.TextBuffer.CurrentSnapshot;
    }

    public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

    internal ITextSnapshot Snapshot { get; private set; }

    private void HandleBufferChanged(object sender, TextContentChangedEventArgs args)
    {
        var editSpans = args.Changes.Select(change => new SnapshotSpan(args.After, change.NewSpan)).ToList();

        InvalidateSpans(editSpans);
    }

    protected void InvalidateSpans(IList<SnapshotSpan> spans)
    {
        lock (invalidatedSpans)
        {
            var wasEmpty = invalidatedSpans.Count == 0;
            invalidatedSpans.AddRange(spans);

            // Only the call that finds the list empty schedules an update; later edits pile up
            // until AsyncUpdate clears the list.
            if (!wasEmpty || invalidatedSpans.Count <= 0)
            {
                return;
            }
        }

        // Runs synchronously and blocks until the update has run on the UI thread; the lock is
        // released first, since AsyncUpdate takes it on the UI thread.
        ThreadHelper.JoinableTaskFactory.Run(
            async delegate
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                AsyncUpdate();
            });
    }

    private void AsyncUpdate()
    {
        if (Snapshot != view.TextBuffer.CurrentSnapshot)
        {
            // Snapshot is out of date, so cached adornments should be, too.
            // Create a new dictionary with updated adornments.
            Snapshot = view.TextBuffer.CurrentSnapshot;
            Dictionary<SnapshotSpan, TAdornment> newDictionary = new();

            // Looping over the dictionary is fine--we're just moving entries one by one
            // over to the new dictionary, not doing complicated LINQ-style manipulation.
            foreach (var oldEntry in adornmentCache)
            {
                // EdgeExclusive keeps text typed at either edge out of the span; when two old
                // spans map to the same new span, the first one kept wins.
                var newKey = oldEntry.Key.TranslateTo(Snapshot, SpanTrackingMode.EdgeExclusive);
                if (!newDictionary.ContainsKey(newKey))
                {
                    newDictionary.Add(newKey, oldEntry.Value);
                }
            }

            // The old one is overwritten by the new one.
            adornmentCache = newDictionary;
        }

        List<SnapshotSpan> spans;

        lock (invalidatedSpans)
        {
            // Invalidated spans may come from several older snapshots; EdgeInclusive translation
            // makes them grow to include text inserted at their edges.
            spans = invalidatedSpans.ConvertAll(span => span.TranslateTo(Snapshot, SpanTrackingMode.EdgeInclusive));
            invalidatedSpans.Clear();
        }

        if (spans.Count == 0)
        {
            return;
        }

        // One event covers all edits, e.g. edits at 10..12 and 40..45 give one span 10..45.
        var editedSpan = new SnapshotSpan(
            spans.Min(span => span.Start),
            spans.Max(span => span.End));

        RaiseTagsChanged(editedSpan);
    }

    protected void RaiseTagsChanged()
    {
        // Invalidates the whole current snapshot, e.g. 0..Length.
        RaiseTagsChanged(new SnapshotSpan(view.TextSnapshot, 0, view.TextSnapshot.Length));
    }

    private void RaiseTagsChanged(SnapshotSpan span)
    {
        TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(span));
    }

    public virtual IEnumerable<ITagSpan<IntraTextAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
        if (!disposed && spans is not null)
        {
            if (spans.Count == 0)
            {
                yield break;
            }

            // Translate the request to the snapshot that this tagger is current with.
            var snapshot = spans[0].Snapshot;
            // Requests may arrive on a different snapshot; work is done on Snapshot and results
            // are translated back.
            var requestedSpans = new NormalizedSnapshotSpanCollection(
                spans.Select(span => span.TranslateTo(Snapshot, SpanTrackingMode.EdgeExclusive)));

            // Translate each adornment to the snapshot that the tagger is requested for.
            foreach (var tagSpan in GetAdornmentTagsOnSnapshot(requestedSpans))
            {
                // Translate the adornment to the requested snapshot.
                var span = tagSpan.Span.TranslateTo(snapshot, SpanTrackingMode.EdgeExclusive);

                // Create a tag span based on the translated span and the tag of the original adornment.
                yield return new TagSpan<IntraTextAdornmentTag>(span, CreateTag(tagSpan));
            }
        }
    }

    private static IntraTextAdornmentTag CreateTag(TagSpan<IntraTextAdornmentTag> tagSpan)
    {
        var adornmentView = tagSpan.Tag.Adornment as IAdornmentView;
        // Only SpaceAbove views get the fixed 12-unit top space; every other adornment keeps
        // default sizing.
        if (adornmentView is null || adornmentView.Placement != AdornmentPlacement.SpaceAbove)
        {
            return new IntraTextAdornmentTag(tagSpan.Tag.Adornment, tagSpan.Tag.RemovalCallback, tagSpan.Tag.Affinity);
        }

        // Size to be consistent with other annotation, missing positioning parameters to match non-space above.
        return new IntraTextAdornmentTag(tagSpan.Tag.Adornment, tagSpan.Tag.RemovalCallback, topSpace, baseline, textHeight, bottomSpace, tagSpan.Tag.Affinity);
    }

    protected abstract TAdornment CreateAdornment(TData data, SnapshotSpan span);

    protected abstract bool UpdateAdornment(TAdornment adornment, TData data);

    protected abstract IEnumerable<Tuple<SnapshotSpan, PositionAffinity?, TData>> GetAdornmentData(NormalizedSnapshotSpanCollection spans);

    private IEnumerable<TagSpan<IntraTextAdornmentTag>> GetAdornmentTagsOnSnapshot(NormalizedSnapshotSpanCollection spans)
    {
        if (spans.Count == 0)
        {
            yield break;
        }

        // Helps determine the snapshotSpans that require adornmentCache additions and which spans will be left over and need to be removed at the end.
        var toRemove = new HashSet<SnapshotSpan>();
        foreach (var keyValuePair in adornmentCache)
        {
            if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(keyValuePair.Key)))
            {
                toRemove.Add(keyValuePair.Key);
            }
        }

        // Duplicates on the same span are dropped by span alone; the first tuple wins whatever its
        // data.
        var spanDataPairs = GetAdornmentData(spans).Distinct(comparer);

        foreach (var (snapshotSpan, affinity, data) in spanDataPairs)
        {
            // If adornment is in cache
            if (adornmentCache.TryGetValue(snapshotSpan, out var adornmentInCache))
            {
                // And updated, keep it
                if (UpdateAdornment(adornmentInCache, data))
                {
                    // A cached adornment whose update fails is still yielded for this call but
                    // stays in toRemove and is evicted afterwards.
                    toRemove.Remove(snapshotSpan);
                }
            }
            else
            {
                adornmentInCache = CreateAdornment(data, snapshotSpan);
                if (adornmentInCache is null)
                {
                    continue;
                }

                // Measured with unbounded size so the view knows the adornment's desired size
                // before laying it out.
                adornmentInCache.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                adornmentCache.Add(snapshotSpan, adornmentInCache);
            }

            // return IntraTextAdornment
            yield return new TagSpan<IntraTextAdornmentTag>(snapshotSpan, new IntraTextAdornmentTag(adornmentInCache, null, affinity));
        }

        // Eviction only runs when the caller enumerates the tags to the end.
        foreach (var snapshotSpan in toRemove)
        {
            adornmentCache.Remove(snapshotSpan);
        }
    }

    private class Comparer : IEqualityComparer<Tuple<SnapshotSpan, PositionAffinity?, TData>>
    {
        public bool Equals(Tuple<SnapshotSpan, PositionAffinity?, TData> x, Tuple<SnapshotSpan, PositionAffinity?, TData> y)
        {
            if (x is null && y is null)
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Equality looks only at the span; affinity and data are ignored.
            return x.Item1.Equals(y.Item1);
        }

        public int GetHashCode(Tuple<SnapshotSpan, PositionAffinity?, TData> obj)
        {
            return obj.Item1.GetHashCode();
        }
    }
}
