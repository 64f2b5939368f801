/*
 * Supplies editor tags that attach code insights to lines of one text buffer. Initialize reads the
 * show setting, maps a tracking span to a tag for each line that has editor insights, then
 * subscribes to buffer edits and two messenger messages. GetTags returns the stored spans that,
 * mapped into the requested snapshot, intersect the requested spans. Deleting text drops the spans
 * it covers and dirties the touched lines. A settings save, or an insights change for this file,
 * rebuilds every span and dirties the whole buffer. Dispose unhooks all of this and removes the
 * tagger from the buffer's properties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Shared.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Shared.Editor.CodeInsights;

internal class CodeInsightsTagger : ICodeInsightsTagger
{
    /// <summary>
    /// Copy of ShowCodeInsights, reread only when a settings-saved message arrives.
    /// </summary>
    private bool _enabled;

    private bool _disposed;

    private string _filePath;

    private ITextBuffer2 _buffer;

    /// <summary>
    /// Null until the first build succeeds. It is filled by a full rebuild and trimmed by edits
    /// handled on a background thread, which is why it is a concurrent dictionary.
    /// </summary>
    private ConcurrentDictionary<ITrackingSpan, CodeInsightsTag> _trackingSpans;

    private readonly ILogger _logger;
    private readonly IUserSettings _userSettings;
    private readonly ICodeInsightsManager _codeInsightsManager;

    public CodeInsightsTagger(
        ILogger logger,
        IUserSettings userSettings,
        ICodeInsightsManager codeInsightsManager)
    {
        _logger = logger;
        _userSettings = userSettings;
        _codeInsightsManager = codeInsightsManager;
    }

    /// <summary>
    /// Throws unless called on the UI thread. The cast is needed for the ChangedOnBackground event.
    /// Spans are built before events are hooked.
    /// </summary>
    public ICodeInsightsTagger Initialize(ITextBuffer buffer)
    {
        ThreadHelper.ThrowIfNotOnUIThread(nameof(Initialize));
        _buffer = (ITextBuffer2)buffer;
        _filePath = buffer.GetFileName();
        _enabled = _userSettings.ShowCodeInsights;
        CreateTrackingSpans();

        RegisterEvents();

        return this;
    }

    /// <summary>
    /// Required by ITagger
    /// </summary>
    public IEnumerable<ITagSpan<CodeInsightsTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
        // Stays empty while no insights are loaded for the file; Initialize, a settings change and
        // an insights-changed message build the spans.
        if (_disposed || !_enabled || spans == null || spans.Count == 0 || _trackingSpans == null)
        {
            yield break;
        }

        // If the tracking spans are not initialized, do nothing
        // This is valuable to prevent infinite loops
        if (_trackingSpans.Count == 0)
        {
            yield break;
        }

        // All spans in a normalized collection share one snapshot, so each tracking span is mapped
        // into it once.
        var currentSnapshot = spans[0].Snapshot;

        var spanPairs = _trackingSpans;
        foreach (var trackingSpanPair in spanPairs)
        {
            var spanInCurrentSnapshot = trackingSpanPair.Key.GetSpan(currentSnapshot);

            if (spans.Any(span => span.IntersectsWith(spanInCurrentSnapshot)))
            {
                yield return new TagSpan<CodeInsightsTag>(new SnapshotSpan(currentSnapshot, spanInCurrentSnapshot), trackingSpanPair.Value);
            }
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // Set first so that a repeated Dispose, or a message arriving late, returns early.
        _disposed = true;

        UnregisterEvents();

        ClearTrackingSpans();

        // The provider stores the tagger under the interface type, so it is removed by that key
        _buffer.Properties.RemoveProperty(typeof(ICodeInsightsTagger));
    }

    private void CreateTrackingSpans()
    {
        if (_disposed || !_enabled || string.IsNullOrEmpty(_filePath))
        {
            return;
        }

        try
        {
            var currentSnapshot = _buffer.CurrentSnapshot;
            if (currentSnapshot == null || currentSnapshot.Length == 0)
            {
                return;
            }

            var trackingSpans = new ConcurrentDictionary<ITrackingSpan, CodeInsightsTag>();

            // The manager is queried one line at a time, with that line as both start and end.
            foreach (var line in currentSnapshot.Lines)
            {
                var codeInsights = _codeInsightsManager.GetCodeInsights(_filePath, line.LineNumber, line.LineNumber, CodeInsightVisibility.Editor);
                if (codeInsights is null or { Count: 0 })
                {
                    continue;
                }

                // The span skips the leading characters counted by FirstNonNoiseCharIndex. For
                // example, if it returns 4 on a 10-character line, the span covers characters 4 to
                // 9. EdgeExclusive keeps text typed at either edge outside the span.
                var firstNonNoiseCharIndex = line.GetText().FirstNonNoiseCharIndex();
                var trackingSpan = currentSnapshot.CreateTrackingSpan(new SnapshotSpan(line.Start + firstNonNoiseCharIndex, line.Length - firstNonNoiseCharIndex), SpanTrackingMode.EdgeExclusive);
                trackingSpans[trackingSpan] = new CodeInsightsTag(codeInsights);
            }

            // The new dictionary is swapped in only after all lines are done, so GetTags never
            // reads a half-built map. If the snapshot is empty or an exception occurs, the earlier
            // dictionary stays in place.
            _trackingSpans = trackingSpans;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating code insights tracking spans for '{file}'.", _filePath);
        }
    }

    private void ClearTrackingSpans()
    {
        // Cleared in place rather than set to null, so GetTags finds a count of zero and yields
        // nothing.
        _trackingSpans?.Clear();
    }

    /// <summary>
    /// Raised through ChangedOnBackground, so it runs off the UI thread.
    /// </summary>
    private void OnBufferChanged(object sender, TextContentChangedEventArgs args)
    {
        if (_disposed || !_enabled || args.Changes.Count == 0)
        {
            return;
        }

        // filter spans to remove
        var spansToRemove = new List<ITrackingSpan>();
        foreach (var change in args.Changes)
        {
            // Only pure deletions remove spans. A span is removed when, taken in the snapshot
            // before the edit, it lies wholly inside the deleted range. For example, deleting
            // 10–40 drops a span at 12–30 but keeps one at 35–50.
            if (_trackingSpans != null && string.IsNullOrEmpty(change.NewText) && !string.IsNullOrEmpty(change.OldText))
            {
                spansToRemove.AddRange(
                    _trackingSpans
                       .Where(span => change.OldSpan.Contains(span.Key.GetSpan(args.Before)))
                       .Select(span => span.Key));
            }
        }

        foreach (var spanToRemove in spansToRemove)
        {
            _trackingSpans.TryRemove(spanToRemove, out _);
        }

        var eventHandler = TagsChanged;
        if (eventHandler == null)
        {
            return;
        }

        // Spans were inserted or deleted so dirty tags from the beginning of the first modified line to the end of the last modified line
        var snapshot = args.After;

        // Changes are always stored in order by position from first to last. Changes do not overlap.
        var startPosition = args.Changes[0].NewPosition;
        var endPosition = args.Changes[^1].NewEnd;

        var span = new SnapshotSpan(
            snapshot.GetLineFromPosition(startPosition).Start, snapshot.GetLineFromPosition(endPosition).End);
        eventHandler(this, new SnapshotSpanEventArgs(span));
    }

    private void OnUserSettingsChanged(object recipient, UserSettingsSavedMessage message)
    {
        if (_disposed)
        {
            return;
        }

        // The tags are rebuilt even when disabled. The clear then leaves no spans, and the
        // whole-buffer TagsChanged makes existing tags disappear.
        _enabled = _userSettings.ShowCodeInsights;
        RebuildTags();
    }

    private void OnCodeInsightsChanged(object recipient, CodeInsightsChangedMessage message)
    {
        if (_disposed || !_enabled || message == null)
        {
            return;
        }

        // A message with an empty path applies to every file. Paths are compared ignoring case.
        if (string.IsNullOrEmpty(message.FilePath) || message.FilePath.Equals(_filePath, StringComparison.InvariantCultureIgnoreCase))
        {
            RebuildTags();
        }
    }

    private void RebuildTags()
    {
        ClearTrackingSpans();
        CreateTrackingSpans();

        // The whole current snapshot is dirtied, because any line may have gained or lost
        // insights.
        TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(_buffer.CurrentSnapshot, 0, _buffer.CurrentSnapshot.Length)));
    }

    private void RegisterEvents()
    {
        if (_buffer != null)
        {
            // ReSharper disable once PossibleNullReferenceException
            _buffer.ChangedOnBackground += OnBufferChanged;
        }

        // The messenger holds the tagger weakly. Dispose unregisters both message types.
        WeakReferenceMessenger.Default.Register<UserSettingsSavedMessage>(this, OnUserSettingsChanged);
        WeakReferenceMessenger.Default.Register<CodeInsightsChangedMessage>(this, OnCodeInsightsChanged);
    }

    private void UnregisterEvents()
    {
        if (_buffer != null)
        {
            // ReSharper disable once PossibleNullReferenceException
            _buffer.ChangedOnBackground -= OnBufferChanged;
        }

        WeakReferenceMessenger.Default.Unregister<UserSettingsSavedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<CodeInsightsChangedMessage>(this);
    }

#pragma warning disable 67
    /// <summary>
    /// Required by ITagger
    /// </summary>
    public event EventHandler<SnapshotSpanEventArgs> TagsChanged;
#pragma warning restore 67
}
