using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Shared.ErrorsList;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Threading;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis
{
    /// <summary>
    /// Tags each static analysis violation in one text buffer and mirrors the same results into the
    /// error list. A new analysis runs after edits pause, on a refresh message, and never while
    /// disabled or after disposal.
    /// </summary>
    internal class StaticAnalysisViolationTagger : ITagger<StaticAnalysisViolationTag>, IDisposable
    {
        public static readonly string CacheLastUpdateTimeProp = "CacheLastUpdateTime";

        private const string DefaultEncoding = "utf-8";
        /// <summary>
        /// Delay in milliseconds between the last buffer change and the analysis request.
        /// </summary>
        private const int ModificationWaitInterval = 500; // 0.5s

        private readonly ITextView textView;
        private readonly ITextBuffer buffer;
        private readonly IStaticAnalysisManager manager;
        private readonly IVisualStudioService visualStudio;
        private readonly TableDataSource tableDataSource;

        private IList<ViolationTrackingSpan> violationTrackingSpans;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private bool enabled;

        private bool disposed = false;
        private long fileLastModificationTime = 0;

        public StaticAnalysisViolationTagger(
            TableDataSource tableDataSource,
            ITextBuffer buffer,
            ITextView textView,
            IStaticAnalysisManager manager,
            IVisualStudioService visualStudio,
            bool enabled)
        {
            this.buffer = buffer;
            this.manager = manager;
            this.enabled = enabled;
            this.textView = textView;
            this.visualStudio = visualStudio;
            this.tableDataSource = tableDataSource;

            RegisterEvents();
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<ITagSpan<StaticAnalysisViolationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            // The list is swapped, never changed, so one read gives a stable set to enumerate.
            var violationTrackingSpans = this.violationTrackingSpans;

            // No tags while disabled, after disposal, or before any analysis has produced spans.
            if (spans == null || spans.Count == 0 || !enabled || disposed || violationTrackingSpans == null || violationTrackingSpans.Count == 0)
            {
                yield break;
            }

            var snapshot = spans[0].Snapshot;

            for (int i = 0; i < violationTrackingSpans.Count; i++)
            {
                var violationTrackingSpan = violationTrackingSpans[i];
                // Maps the span captured at analysis time onto the requested snapshot, so tags
                // follow edits made since the analysis ran.
                var spanInSnapshot = violationTrackingSpan.TrackingSpan.GetSpan(snapshot);

                for (int j = 0; j < spans.Count; j++)
                {
                    if (spanInSnapshot.IntersectsWith(spans[j]))
                    {
                        yield return new TagSpan<StaticAnalysisViolationTag>(
                            new SnapshotSpan(snapshot, spanInSnapshot),
                            new StaticAnalysisViolationTag(violationTrackingSpan.Violation));

                        // Yields each violation at most once, even when it intersects several
                        // requested spans.
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Dispose runs at most once. The finally block marks it disposed even if cleanup
            // throws.
            if (disposed)
            {
                return;
            }

            try
            {
                UnregisterEvents();

                if (violationTrackingSpans != null)
                {
                    violationTrackingSpans = null;
                }

                // Cancels any ongoing operations.
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                var fileName = buffer.GetFileName();
                // Closing the view removes this file's entries from the error list.
                tableDataSource.Clear(fileName);
            }
            catch
            {
                // Ignored
            }
            finally
            {
                disposed = true;
            }
        }

        // This method will be executed by the main thread.
        // It will request an analysis for the fileName.
        internal async void RequestAnalysisAsync(object sender, EventArgs e)
        {
            if (!enabled || !manager.IsReady)
            {
                return;
            }

            // Sets the current time as this file's last modification time.
            var fileLastModificationTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // The field keeps only the latest change's timestamp. After the delay, a call proceeds
            // only if its own timestamp still matches. Example: edits at 0 ms and 300 ms leave
            // only the second call to analyze, at about 800 ms.
            this.fileLastModificationTime = fileLastModificationTime;

            try
            {
                // Cancel any pending operations.
                if (cancellationTokenSource != null)
                {
                    // Cancelling the previous source makes the earlier call's pending Task.Delay
                    // throw, and the catch below ends that call.
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }

                // Create a new cancellation token.
                cancellationTokenSource = new CancellationTokenSource();

                // We add a delay to postpone the code analysis to give
                // to the user the chance to keep typing without impacting the
                // expensive code analysis execution.
                await Task.Delay(ModificationWaitInterval, cancellationTokenSource.Token);
            }
            catch
            {
                // Just stop the execution
                return;
            }

            // Only request a new analysis if the user didn't type or
            // modified the file anything else in the meanwhile.
            if (this.fileLastModificationTime == fileLastModificationTime && !cancellationTokenSource.IsCancellationRequested)
            {
                await TryUpdateTrackingSpansAsync(true, cancellationTokenSource.Token);
            }
        }

        internal async Task TryUpdateTrackingSpansAsync(bool notifyTagsChanged, CancellationToken cancellationToken)
        {
            // This code might be executed on a Task in a separated thread, so we need to protect it.
            if (!enabled || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            try
            {
                await UpdateTrackingSpansAsync(cancellationToken);

                // Update the cache last update property
                textView.Properties[CacheLastUpdateTimeProp] = manager.CacheLastUpdateTime;

                if (notifyTagsChanged)
                {
                    NotifyTagsChanged();
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore analysis canceled execution
            }
            catch
            {
                // Ignored - Clear the tracking spans to erase the violation tags
                ClearTrackingSpans();
            }
        }

        // Update the internal cache for updated violations.
        private async Task UpdateTrackingSpansAsync(CancellationToken cancellationToken)
        {
            // We need to run this code in the main thread since the TextBuffer must be
            // accessed from the main thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            // Get current file name.
            var fileName = buffer.GetFileName();
            // The text, file name and encoding are read on the main thread before switching away,
            // so the analysis works on one consistent copy of the buffer.
            var content = buffer.CurrentSnapshot.GetText();
            var language = LanguageUtils.ParseFromFileName(fileName);

            // Get the encoding of the current document
            var textDocument = buffer.GetTextDocument();
            // Falls back to "utf-8" when the buffer has no text document or that document has no
            // encoding.
            var encoding = textDocument?.Encoding == null ? DefaultEncoding : textDocument.Encoding.WebName;

            // We need to switch to a background thread in order to
            // allow the static analysis manager to run parallel static analysis
            // operations that depends in intensive I/O operations.
            await TaskScheduler.Default;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Run the analysis for the current content of the file.
            var violations = await manager.TryAnalyzeAsync(fileName, content, language, encoding, cancellationToken);
            if (violations == null || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Remove the previously cached tracking spans
            ClearTrackingSpans();

            // Check if we're allowed to perform further operations
            // before trying to caching the analysis result.
            if (disposed || !enabled || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Create the tracking spans for the violations
            var trackingSpans = CreateTrackingSpans(violations, buffer.CurrentSnapshot, cancellationToken).ToList();
            if (trackingSpans == null || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Atomically replaces the cached entries for violations related with the current filename
            violationTrackingSpans = trackingSpans;

            // Populate latest code analysis data into the Error List
            var projectName = await visualStudio.GetProjectNameAsync(fileName, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Clear the entry for the current updated file name
            tableDataSource.Clear(fileName);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Publish the new list of errors for the provided project
            tableDataSource.AddErrors(
                violations.Select(violation => violation.ToError()),
                projectName,
                fileName);
        }

        private IEnumerable<ViolationTrackingSpan> CreateTrackingSpans(
            IEnumerable<StaticAnalysisViolation> violations, ITextSnapshot snapshot, CancellationToken cancellationToken)
        {
            if (snapshot != null)
            {
                if (snapshot.Length == 0)
                {
                    yield break;
                }

                ITrackingSpan trackingSpan = null;
                // Violations are processed in ascending Priority order, and tags are yielded in
                // that order.
                var orderedViolations = violations.OrderBy(violation => violation.Priority);
                foreach (var violation in orderedViolations)
                {
                    // Exit if the request was cancelled.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    try
                    {
                        trackingSpan = null;

                        // Skip violations that point past the last line of the document.
                        if (violation.Start.Line > snapshot.LineCount || violation.End.Line > snapshot.LineCount)
                        {
                            continue;
                        }

                        // We need to adjust values since the API
                        // works with 1-based values, and the text editor works with zero-based values.
                        var lineNumber = violation.Start.Line - 1;
                        var lastLineNumber = violation.End.Line - 1;
                        var offset = violation.Start.Col - 1;
                        var lastOffset = violation.End.Col - 1;

                        // We need to translate line and column into absolute offset.
                        var startPosition = snapshot.GetLineFromLineNumber(lineNumber).Start.Position + offset;
                        var endPosition = snapshot.GetLineFromLineNumber(lastLineNumber).Start.Position + lastOffset;

                        // Do a sanity check
                        if (startPosition > snapshot.Length || endPosition > snapshot.Length)
                        {
                            continue;
                        }

                        // Do another sanity check
                        if (startPosition > endPosition)
                        {
                            continue;
                        }

                        // Start equal to end gives a zero-length span, which is still tagged.
                        var span = new SnapshotSpan(snapshot, startPosition, (endPosition - startPosition));
                        // With EdgeExclusive, text typed at either edge of the span is not drawn
                        // into it.
                        trackingSpan = snapshot.CreateTrackingSpan(span, SpanTrackingMode.EdgeExclusive);
                    }
                    catch
                    {
                        // Ignored
                    }

                    if (trackingSpan != null)
                    {
                        yield return new ViolationTrackingSpan(trackingSpan, violation);
                    }
                }
            }
        }

        private void NotifyTagsChanged()
        {
            TagsChanged?.Invoke(
                this,
                new SnapshotSpanEventArgs(
                   new SnapshotSpan(
                       textView.TextBuffer.CurrentSnapshot,
                       new Span(
                           0,
                           textView.TextBuffer.CurrentSnapshot.Length))));
        }

        private void ClearTrackingSpans()
        {
            // Clears the cached tracking spans by swapping in an empty list, since GetTags may be
            // reading the old one on another thread
            if (violationTrackingSpans?.Count > 0)
            {
                violationTrackingSpans = new List<ViolationTrackingSpan>();
            }
        }

        private void RegisterEvents()
        {
            textView.Closed += OnTextViewClosed;
            buffer.PostChanged += RequestAnalysisAsync;
            // The messenger holds this recipient weakly. UnregisterEvents removes all three
            // registrations on dispose.
            WeakReferenceMessenger.Default.Register<StaticAnalyzerSettingsMessage>(this, OnStaticAnalyzerSettingsChanged);
            WeakReferenceMessenger.Default.Register<RefreshCodeAnalysisMessage>(this, OnRefreshCodeAnalysis);
            WeakReferenceMessenger.Default.Register<DisableStaticAnalysisMessage>(this, OnDisableStaticAnalysis);
        }

        private void UnregisterEvents()
        {
            if (textView != null)
            {
                textView.Closed -= OnTextViewClosed;
            }

            if (buffer != null)
            {
                buffer.PostChanged -= RequestAnalysisAsync;
            }

            WeakReferenceMessenger.Default.Unregister<RefreshCodeAnalysisMessage>(this);
            WeakReferenceMessenger.Default.Unregister<DisableStaticAnalysisMessage>(this);
            WeakReferenceMessenger.Default.Unregister<StaticAnalyzerSettingsMessage>(this);
        }

        private void OnStaticAnalyzerSettingsChanged(object recipient, StaticAnalyzerSettingsMessage message)
        {
            try
            {
                if (message.EnabledChanged)
                {
                    // Enables/Disables the analyzer
                    enabled = message.StaticAnalysisEnabled;

                    if (!enabled)
                    {
                        // Clears the cached tracking spans
                        ClearTrackingSpans();

                        // Clear all existing tags
                        NotifyTagsChanged();
                    }
                }
            }
            catch
            {
                // Ignored
            }
        }

        private void OnDisableStaticAnalysis(object recipient, DisableStaticAnalysisMessage message)
        {
            try
            {
                // Unlike the settings message, this always disables, regardless of any flag.
                enabled = false;
                ClearTrackingSpans();
                NotifyTagsChanged();
            }
            catch
            {
                // Ignored
            }
        }

        private void OnRefreshCodeAnalysis(object recipient, RefreshCodeAnalysisMessage message)
        {
            // Asks for an async analysis request.
            RequestAnalysisAsync(this, EventArgs.Empty);
        }

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            // Dispose
            Dispose();
        }
    }
}
