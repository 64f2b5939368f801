/*
 * Supplies light-bulb actions for one text view from the static-analysis violation tags that its
 * aggregator reports. GetSuggestedActions collects the violations under the requested span and
 * wraps them in one StaticAnalysisActions. HasSuggestedActionsAsync answers whether any tag lies
 * in the span, and batched tag changes are forwarded as SuggestedActionsChanged. The disposed flag
 * is set once by Dispose, and after that every entry point returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal class StaticAnalysisActionsSource : ISuggestedActionsSource, ITelemetryIdProvider<Guid>
{
    private bool disposed;

    private readonly ITagAggregator<StaticAnalysisViolationTag> tagAggregator;

    public StaticAnalysisActionsSource(ITagAggregator<StaticAnalysisViolationTag> tagAggregator)
    {
        this.tagAggregator = tagAggregator;
        this.tagAggregator.BatchedTagsChanged += OnTagsChanged;
    }

    public event EventHandler<EventArgs> SuggestedActionsChanged;

    public IEnumerable<SuggestedActionSet> GetSuggestedActions(
        ISuggestedActionCategorySet requestedActionCategories,
        Microsoft.VisualStudio.Text.SnapshotSpan range,
        CancellationToken cancellationToken)
    {
        if (disposed)
        {
            yield break;
        }

        // Tags whose Tag or Annotation is null are dropped, so only real violations reach the
        // action. The list is materialized so the count check and the action share one pass over
        // the aggregator.
        var violations = tagAggregator.GetTags(range)
                                      .Select(tagSpan => tagSpan.Tag?.Annotation)
                                      .Where(violation => violation != null)
                                      .ToList();

        if (violations.Count == 0)
        {
            yield break;
        }

        yield return new SuggestedActionSet(
            "CodeFix",
            new ISuggestedAction[] { new StaticAnalysisActions(violations, range) });
    }

    public bool TryGetTelemetryId(out Guid telemetryId)
    {
        telemetryId = Guid.Empty;
        return false;
    }

    public void Dispose()
    {
        if (!disposed)
        {
            // Unsubscribing and disposing the view's aggregator before setting the flag lets a
            // repeated Dispose do nothing.
            tagAggregator.BatchedTagsChanged -= OnTagsChanged;
            tagAggregator.Dispose();
            disposed = true;
        }
    }

    private void OnTagsChanged(object sender, EventArgs e)
    {
        if (!disposed)
        {
            // Raising this tells the editor that its cached actions may be stale after the tags
            // changed.
            SuggestedActionsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public Task<bool> HasSuggestedActionsAsync(ISuggestedActionCategorySet requestedActionCategories, Microsoft.VisualStudio.Text.SnapshotSpan range, CancellationToken cancellationToken)
    {
        // Runs the lookup on the thread pool and counts any tag in the span, without the
        // null-annotation filtering that GetSuggestedActions applies.
        return Task.Run(
            () =>
            {
                if (disposed)
                {
                    return false;
                }

                var tags = tagAggregator.GetTags(range);
                if (tags == null)
                {
                    return false;
                }

                return tags.Any();
            },
            cancellationToken);
    }
}
