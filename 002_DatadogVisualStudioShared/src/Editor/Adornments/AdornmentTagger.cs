/*
 * Feeds the generic adornment tagger with AdornmentTag data read from a tag aggregator over the
 * view's buffer. Controls come from the view factory. A cached control is reused only when its
 * view model accepts the new tag. Four messenger messages each make it raise a tags-changed event
 * over the whole snapshot. Dispose unregisters those messages, removes the per-view singleton
 * entry and disposes the aggregator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Shared.Extensions;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.Adornments;

internal class AdornmentTagger : AbstractAdornmentTagger<AdornmentTag, UserControl>, IDisposable
{
    /// <summary>
    /// Builds the control for each tag; any exception it throws is absorbed in CreateAdornment.
    /// </summary>
    private readonly IViewFactory viewFactory;
    /// <summary>
    /// Source of the AdornmentTag instances; this class disposes it in Dispose.
    /// </summary>
    private readonly ITagAggregator<AdornmentTag> tagger;

    public AdornmentTagger(IWpfTextView view, ITagAggregator<AdornmentTag> tagger, IViewFactory viewFactory)
        : base(view)
    {
        this.tagger = tagger;
        this.viewFactory = viewFactory;
        // Registering in the constructor lets a message trigger a re-tag as soon as the tagger
        // exists.
        RegisterEvents();
    }

    public void Dispose()
    {
        // Repeated calls return here, so the aggregator is disposed at most once.
        if (disposed)
        {
            return;
        }

        disposed = true;

        UnregisterEvents();

        // Removes the per-view singleton entry keyed by this type, so a later tagger request for
        // this view creates a new instance instead of returning the disposed one.
        view.Properties.RemoveProperty(GetType());

        tagger.Dispose();
    }

    protected override UserControl CreateAdornment(AdornmentTag tag, SnapshotSpan span)
    {
        try
        {
            // A result that is not a UserControl becomes null through as, and the base class then
            // skips that tag.
            return viewFactory.Create(tag) as UserControl;
        }
        catch (Exception)
        {
            // swallow the exception. The content will not be added to the view.
            // But viewing the error message in output window is not helpful, so not logging.
        }
        return null;
    }

    protected override bool UpdateAdornment(UserControl adornment, AdornmentTag tag)
    {
        // Returns false when the control has no IAdornmentViewModel or the model rejects the tag.
        // The base class still yields the control for this pass, then drops it from the cache if
        // it lies in the requested spans.
        return adornment.DataContext is IAdornmentViewModel viewModel &&
               viewModel.Update(tag);
    }

    protected override IEnumerable<Tuple<SnapshotSpan, PositionAffinity?, AdornmentTag>> GetAdornmentData(NormalizedSnapshotSpanCollection spans)
    {
        if (disposed || spans == null || spans.Count == 0)
        {
            yield break;
        }

        // A normalized collection holds spans of one snapshot, so the first span's snapshot is
        // used to map every tag.
        if (spans[0].Snapshot is not { } snapshot)
        {
            yield break;
        }

        // Tags are queried over each whole intersecting line, so a tag on a touched line is found
        // even outside the requested span.
        foreach (var intersectingLine in spans.GetIntersectingLines())
        {
            foreach (var tagMappingSpan in tagger.GetTags(intersectingLine.Extent))
            {
                var mappedSpans = tagMappingSpan.Span.GetSpans(snapshot);
                // Tags that map to zero or several pieces in this snapshot are skipped.
                if (mappedSpans.Count == 1)
                {
                    // Anchors the adornment as a zero-length span at the tag start; for example, a
                    // tag covering 10..25 yields 10..10.
                    var span = new SnapshotSpan(mappedSpans[0].Start, 0);
                    yield return Tuple.Create(span, new PositionAffinity?(PositionAffinity.Predecessor), tagMappingSpan.Tag);
                }
            }
        }
    }

    private void OnIntellisenseProgressChanged(object recipient, IntellisenseProgressChangedMessage intellisense)
    {
        // Once intellisense has completed, we can update our adornments.
        if (intellisense is { IsInProgress: false })
        {
            RaiseTagsChanged();
        }
    }

    private void OnTagsChangedMessage(object recipient, TagsChangedMessage message)
    {
        // This handler and the two after it re-tag the whole current snapshot, not just a changed
        // range.
        RaiseTagsChanged();
    }

    private void OnUserSettingsSaved(object recipient, UserSettingsSavedMessage message)
    {
        RaiseTagsChanged();
    }

    private void OnCodeInsightsChanged(object recipient, CodeInsightsChangedMessage message)
    {
        RaiseTagsChanged();
    }

    private void RegisterEvents()
    {
        WeakReferenceMessenger.Default.Register<TagsChangedMessage>(this, OnTagsChangedMessage);
        WeakReferenceMessenger.Default.Register<UserSettingsSavedMessage>(this, OnUserSettingsSaved);
        WeakReferenceMessenger.Default.Register<CodeInsightsChangedMessage>(this, OnCodeInsightsChanged);
        WeakReferenceMessenger.Default.Register<IntellisenseProgressChangedMessage>(this, OnIntellisenseProgressChanged);
    }

    private void UnregisterEvents()
    {
        // Unregistering by message type and recipient stops the handlers from being called for a
        // disposed tagger.
        WeakReferenceMessenger.Default.Unregister<TagsChangedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<UserSettingsSavedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<CodeInsightsChangedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<IntellisenseProgressChangedMessage>(this);
    }
}
