/*
 * Draws editor squiggles for static analysis violations by turning the StaticAnalysisViolationTag
 * values from a tag aggregator into error tags. GetTags reads the aggregator's tags, maps each one
 * onto the requested snapshot, and picks one of four error types from the violation's severity.
 * The four exported ErrorTypeDefinition fields and the nested EditorFormatDefinition classes share
 * the same name strings, so each error type gets its own squiggle color. When the aggregator
 * reports a batched change, the tagger raises TagsChanged over the whole buffer. After Dispose,
 * both GetTags and the change handler return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis;

/// <summary>
/// Nested format definitions and a severity switch all use these four names, so renaming one means
/// changing every use together.
/// </summary>
internal class StaticAnalysisSquiggleTagger : ITagger<IErrorTag>, IDisposable
{
    private const string StaticAnalysisCritical = "Datadog Static Analysis Critical";
    private const string StaticAnalysisError = "Datadog Static Analysis Error";
    private const string StaticAnalysisWarning = "Datadog Static Analysis Warning";
    private const string StaticAnalysisInfo = "Datadog Static Analysis Information";

    /// <summary>
    /// MEF exports the field only for its attributes, which is why it stays null; the editor
    /// matches an error tag's type to this Name.
    /// </summary>
    [Export(typeof(ErrorTypeDefinition))]
    [Name(StaticAnalysisCritical)]
    private static readonly ErrorTypeDefinition StaticAnalysisCriticalTypeDefinition = null;

    [Export(typeof(ErrorTypeDefinition))]
    [Name(StaticAnalysisError)]
    private static readonly ErrorTypeDefinition StaticAnalysisErrorTypeDefinition = null;

    [Export(typeof(ErrorTypeDefinition))]
    [Name(StaticAnalysisWarning)]
    private static readonly ErrorTypeDefinition StaticAnalysisWarningTypeDefinition = null;

    [Export(typeof(ErrorTypeDefinition))]
    [Name(StaticAnalysisInfo)]
    private static readonly ErrorTypeDefinition StaticAnalysisInfoTypeDefinition = null;

    /// <summary>
    /// Read only in OnTagsChanged, to size the span passed with TagsChanged.
    /// </summary>
    private ITextBuffer buffer = null;
    /// <summary>
    /// Owned by this tagger: it is unsubscribed and disposed in Dispose.
    /// </summary>
    private ITagAggregator<StaticAnalysisViolationTag> tagAggregator = null;
    /// <summary>
    /// Set once by Dispose; GetTags and OnTagsChanged check it first.
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// The Name matches the critical error type so the editor colors that squiggle red; the Order
    /// attributes chain Critical before Error, Warning and Info.
    /// </summary>
    [Export(typeof(EditorFormatDefinition))]
    [UserVisible(true)]
    [Name(StaticAnalysisCritical)]
    [Order(Before = StaticAnalysisError)]
    internal class StaticAnalysisCriticalFormatDefinition : EditorFormatDefinition
    {
        public StaticAnalysisCriticalFormatDefinition()
        {
            ForegroundColor = Colors.Red;
            BackgroundCustomizable = false;
            DisplayName = StaticAnalysisCritical;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [UserVisible(true)]
    [Name(StaticAnalysisError)]
    [Order(Before = StaticAnalysisWarning)]
    internal class StaticAnalysisErrorFormatDefinition : EditorFormatDefinition
    {
        public StaticAnalysisErrorFormatDefinition()
        {
            ForegroundColor = Colors.Magenta;
            BackgroundCustomizable = false;
            DisplayName = StaticAnalysisError;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name(StaticAnalysisWarning)]
    [UserVisible(true)]
    [Order(Before = StaticAnalysisInfo)]
    internal class StaticAnalysisWarningFormatDefinition : EditorFormatDefinition
    {
        public StaticAnalysisWarningFormatDefinition()
        {
            ForegroundColor = Colors.Orange;
            BackgroundCustomizable = false;
            DisplayName = StaticAnalysisWarning;
        }
    }

    [Export(typeof(EditorFormatDefinition))]
    [Name(StaticAnalysisInfo)]
    [UserVisible(true)]
    [Order(After = StaticAnalysisWarning)]
    internal class StaticAnalysisInfoFormatDefinition : EditorFormatDefinition
    {
        public StaticAnalysisInfoFormatDefinition()
        {
            ForegroundColor = Colors.White;
            BackgroundCustomizable = false;
            DisplayName = StaticAnalysisInfo;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StaticAnalysisSquiggleTagger"/> class.
    /// </summary>
    /// <param name="buffer">The buffer to tag.</param>
    /// <param name="tagAggregator">The tag aggregator to use the view updates occur with the document updates.</param>
    public StaticAnalysisSquiggleTagger(ITextBuffer buffer, ITagAggregator<StaticAnalysisViolationTag> tagAggregator)
    {
        this.buffer = buffer;
        this.tagAggregator = tagAggregator;
        this.tagAggregator.BatchedTagsChanged += OnTagsChanged;
    }

    public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

    public IEnumerable<ITagSpan<IErrorTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
        if (spans == null || spans.Count == 0)
        {
            yield break;
        }

        if (disposed)
        {
            yield break;
        }

        // A NormalizedSnapshotSpanCollection holds spans from one snapshot, so the first span's
        // snapshot stands for all of them.
        var snapshot = spans[0].Snapshot;

        // Enumerate all the static analysis tags for the current buffer
        foreach (var tag in tagAggregator.GetTags(spans))
        {
            // Maps the aggregated span onto the requested snapshot; the result can hold zero or
            // several spans.
            var staticAnalysisViolationSpans = tag.Span.GetSpans(snapshot);

            // A violation is drawn only when it maps to exactly one span; one that maps to none or
            // splits into several is skipped.
            if (staticAnalysisViolationSpans.Count == 1)
            {
                yield return new TagSpan<IErrorTag>(
                    staticAnalysisViolationSpans[0],
                    new StaticAnalysisSquiggleTag(
                        SquiggleTypeBySeverity(tag.Tag.Annotation.Severity),
                        new Views.StaticAnalysisViolationView(tag.Tag.Annotation)));
            }
        }
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        // Unsubscribes before disposing the aggregator, so the handler is not left attached to a
        // disposed aggregator.
        tagAggregator.BatchedTagsChanged -= OnTagsChanged;
        tagAggregator.Dispose();
        this.disposed = true;
    }

    /// <summary>
    /// Matching is exact and case sensitive, so "warning", null or any unknown value falls to Info,
    /// e.g. "WARNING" gives the warning type but "Warning" gives Info.
    /// </summary>
    private static string SquiggleTypeBySeverity(string severity)
    {
        switch (severity)
        {
            case "CRITICAL":
                return StaticAnalysisCritical;
            case "ERROR":
                return StaticAnalysisError;
            case "WARNING":
                return StaticAnalysisWarning;
            default:
                return StaticAnalysisInfo;
        }
    }

    /// <summary>
    /// Upadtes the view when the tags are updated in the document.
    /// Suggested by https://github.com/dotnet/roslyn-sdk/blob/main/samples/CSharp/SemanticClassifier/SemanticClassifierReference/CSharpSemanticTagger.cs#L60.
    /// </summary>
    /// <param name="sender">Event sources.</param>
    /// <param name="e">Event defails.</param>
    private void OnTagsChanged(object sender, EventArgs e)
    {
        if (disposed)
        {
            return;
        }

        // An empty buffer raises no event, since there is no span to report.
        if (this.buffer.CurrentSnapshot == null || this.buffer.CurrentSnapshot.Length == 0)
        {
            return;
        }

        if ((this.TagsChanged != null) && (this.buffer.CurrentSnapshot.Length > 0))
        {
            // Reports the whole current snapshot as changed, e.g. span 0 to 1200 for a
            // 1200-character buffer, so the editor asks GetTags again for everything it shows.
            this.TagsChanged(this, new SnapshotSpanEventArgs(new SnapshotSpan(this.buffer.CurrentSnapshot, 0, this.buffer.CurrentSnapshot.Length)));
        }
    }
}
