using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Datadog.VisualStudio.Core.Logs;
using Datadog.VisualStudio.Core.Logs.Impl;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Shared.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

internal class LogsTagger : ILogsTagger
{
    /// <summary>
    /// Each match is either one brace-enclosed run such as "{id}" or a maximal run of non-brace
    /// text, so "User {id} logged" yields "User ", "{id}", " logged". A lone "}" falls into the
    /// text run; an unclosed "{" is matched by neither branch and is skipped.
    /// </summary>
    private const string RegexPattern = "(\\{[^}]+\\}|[^{]+)";

    private static readonly IEnumerable<ITagSpan<LogsTag>> EmptyList = Enumerable.Empty<ITagSpan<LogsTag>>();

    /// <summary>
    /// Indicates whether the object has been disposed
    /// </summary>
    private bool disposed;

    private ITextBuffer? buffer;

    private DocumentCache? cache;

    private readonly ILogger logger;
    private readonly ILogsService logsService;

    public LogsTagger(ILogger logger, ILogsService logsService)
    {
        this.logger = logger;
        this.logsService = logsService;
    }

    public ILogsTagger Initialize(ITextBuffer buffer)
    {
        this.buffer = buffer;

        RegisterEvents();

        return this;
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;

        try
        {
            // The provider stores the tagger under the interface type, so it is removed by that key
            this.buffer.Properties.RemoveProperty(typeof(ILogsTagger));

            UnregisterEvents();
            this.buffer = null;

            this.logsService.Dispose();
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, "Error disposing logs tagger.");
        }
    }

    /// <summary>
    /// Gets all tags from all spans
    /// </summary>
    public IEnumerable<ITagSpan<LogsTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
        if (disposed || !logsService.IsEnabled || spans == null || spans.Count == 0 || spans[0].Snapshot == null)
        {
            return EmptyList;
        }

        var snapshot = spans[0].Snapshot;

        // Capture semantic model and Roslyn workspace from UI thread if necessary
        if (cache == null || cache.Snapshot != snapshot)
        {
            // Blocks the caller until the document, semantic model and workspace for this exact
            // snapshot are resolved; the result is reused until the snapshot changes or the
            // messenger handler clears it.
            cache = ThreadHelper.JoinableTaskFactory.Run(() => DocumentCache.TryResolveAsync(buffer, snapshot));
        }

        // Without all three Roslyn pieces no classification or syntax lookup is possible, so
        // nothing is tagged.
        if (cache?.Workspace == null || cache.SemanticModel == null || cache.SyntaxRoot == null)
        {
            return EmptyList;
        }

        var classifiedSpans = GetClassifiedSpans(cache.Workspace, cache.SemanticModel, spans);
        // Candidate spans are the operator tokens; each is mapped back to its enclosing syntax
        // node to find a member access such as "logger.LogInformation".
        return classifiedSpans.SelectMany(identifier => GetTagSpan(snapshot, identifier));
    }

    /// <summary>
    /// Classifies a identifier to see if it is of a kind that should have a tag created on it
    /// </summary>
    private IEnumerable<ITagSpan<LogsTag>> GetTagSpan(
        ITextSnapshot snapshot,
        ClassifiedSpan identifier)
    {
        // The innermost node wins on ties, so for the "." of a member access this returns the
        // MemberAccessExpressionSyntax itself rather than the invocation around it.
        var statement = cache.SyntaxRoot.FindNode(identifier.TextSpan, getInnermostNodeForTie: true);
        if (statement is not MemberAccessExpressionSyntax memberAccessExpression)
        {
            yield break;
        }

        var invocationName = memberAccessExpression.Name.Identifier.Text;
        // A method name absent from the map is not treated as a logging call.
        if (!LogsSupport.SupportedMethods.TryGetValue(invocationName, out var logLevel))
        {
            yield break;
        }

        var snapshotSpan = new SnapshotSpan(snapshot, statement.Span.Start, statement.Span.Length);
        var logLineInfo = new LogLineInfo();

        // Extract log level
        logLineInfo.LogLevel = logLevel;

        // Extract message
        var argument = (memberAccessExpression.Parent as InvocationExpressionSyntax)?.ArgumentList.ChildNodes().FirstOrDefault()
                           ?.ChildNodes().FirstOrDefault() as ExpressionSyntax;
        // Walks invocation, argument list, first argument, then its expression; a call with no
        // arguments, or a method group that is not invoked, yields null and GetFragments adds nothing.
        var fragments = new List<ILogMessageElement>();
        GetFragments(argument, fragments);

        // We only want colorize logs that have fragments
        if (fragments.Count > 0)
        {
            logLineInfo.MessageFormat = new LogMessageFormat(fragments);

            // The service fetches clusters for every collected line; once they arrive, a line
            // that matches some shows its patterns, and any other line its message.
            logsService.CollectLogLineInfo(logLineInfo);
            LogsTag tag = logsService.FindCorrespondingClusterTemplates(logLineInfo, out var similarClusters)
                ? new LogPatternsTag(similarClusters)
                : new LogMessageTag(logLineInfo);
            tag.Info = logLineInfo;
            yield return new TagSpan<LogsTag>(snapshotSpan, tag);
        }
    }

    private static readonly Regex MessageFormatRegex = new(
        pattern: RegexPattern,
        RegexOptions.Compiled);

    /// <summary>
    /// Only a string literal or a "+" concatenation produces fragments; any other expression, such
    /// as an interpolated string or a variable, leaves the list empty and so gets no tag.
    /// </summary>
    private static void GetFragments(ExpressionSyntax argument, List<ILogMessageElement> fragments)
    {
        switch (argument)
        {
            case LiteralExpressionSyntax literalArgument when literalArgument.IsKind(SyntaxKind.StringLiteralExpression):
                // Checks the raw token text so an empty literal "" or an unterminated literal
                // typed mid-edit is skipped, while ValueText below supplies the unescaped content.
                if (NotEmptyOrPartialString(literalArgument.Token.Text))
                {
                    fragments.AddRange(ExtractFragments(literalArgument.Token.ValueText));
                }

                break;
            case BinaryExpressionSyntax binaryExpressionSyntax when binaryExpressionSyntax.IsKind(SyntaxKind.AddExpression):
                ExtractFragments(binaryExpressionSyntax, fragments);
                break;
            default:
                break;
        }
    }

    private static IEnumerable<ILogMessageElement> ExtractFragments(string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            yield break;
        }

        foreach (Match match in MessageFormatRegex.Matches(message))
        {
            var matchValue = match.Value;
            if (matchValue.Length == 0)
            {
                continue;
            }

            // A match starting with "{" can only come from the placeholder branch of the pattern,
            // so checking both ends keeps text runs from being counted as placeholders.
            if (matchValue[0] == '{' && matchValue[^1] == '}')
            {
                // is placeholder
                yield return Placeholder.Instance;
            }
            else
            {
                // not a placeholder
                yield return new TextFragment(matchValue);
            }
        }
    }

    /// <summary>
    /// Recurses down the left and right sides of "+", so "a" + x + "{b}" yields text, a placeholder
    /// for x, then a placeholder for "{b}".
    /// </summary>
    private static void ExtractFragments(ExpressionSyntax expression, List<ILogMessageElement> fragments)
    {
        switch (expression)
        {
            case BinaryExpressionSyntax binaryExpressionSyntax when binaryExpressionSyntax.IsKind(SyntaxKind.AddExpression):
                ExtractFragments(binaryExpressionSyntax.Left, fragments);
                ExtractFragments(binaryExpressionSyntax.Right, fragments);
                break;
            case LiteralExpressionSyntax literalExpressionSyntax when literalExpressionSyntax.IsKind(SyntaxKind.StringLiteralExpression):
                // We only need to check the fragments of string literals
                fragments.AddRange(ExtractFragments(literalExpressionSyntax.Token.ValueText));
                break;
            default:
                // The only way we gain access to the fragments is if the argument is a string
                // If the argument is not a string, we still need to add a placeholder for it
                fragments.Add(Placeholder.Instance);
                break;
        }
    }

    private IEnumerable<ClassifiedSpan> GetClassifiedSpans(
        Workspace workspace,
        SemanticModel model,
        NormalizedSnapshotSpanCollection snapshotSpans)
    {
        // Classification runs per whole line, so a span starting mid-line still finds operators
        // before it on that line.
        var linesInSpans = snapshotSpans.GetIntersectingLines();

        foreach (var line in linesInSpans)
        {
            var lineSpans = Classifier.GetClassifiedSpans(model, TextSpan.FromBounds(line.Start, line.End), workspace);

            // Emit on the go to save LINQ overhead of capturing the filtered lineSpans in a closure
            foreach (var classifiedSpan in lineSpans)
            {
                // Only operator spans, including the member-access dot, are passed on; identifiers
                // and other kinds are ignored.
                if (classifiedSpan.ClassificationType.Equals("operator", StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return classifiedSpan;
                }
            }
        }
    }

    /// <summary>
    /// Checks if the given string is valid and not a partial expression.
    /// E.g. "logger.Information(" - This is not valid.
    /// </summary>
    private static bool NotEmptyOrPartialString(string text) =>
        !string.IsNullOrEmpty(text) && text.StartsWith("\"") && text.EndsWith("\"") && text != "\"\"";

    /// <summary>
    /// Event handler which marks snapshot as dirty when contents change
    /// </summary>
    private void OnBufferChanged(object sender, TextContentChangedEventArgs args)
    {
        if (disposed || !logsService.IsEnabled || args.Changes.Count == 0)
        {
            return;
        }

        // Copied to a local so a handler removed on another thread cannot null it between the
        // check and the call.
        var eventHandler = TagsChanged;
        if (eventHandler == null)
        {
            return;
        }

        // Spans were inserted or deleted so dirty tags from the beginning of the first modified line to the end of the last modified line
        var snapshot = args.After;

        // Changes are always stored in order by position from first to last. Changes do not overlap.
        var startPosition = args.Changes[0].NewPosition;
        // Spans from the first change's start to the last change's end, widened to whole lines, so
        // tags on partly edited lines are recomputed.
        var endPosition = args.Changes[^1].NewEnd;

        var span = new SnapshotSpan(
            snapshot.GetLineFromPosition(startPosition).Start, snapshot.GetLineFromPosition(endPosition).End);
        eventHandler(this, new SnapshotSpanEventArgs(span));
    }

    private void RegisterEvents()
    {
        if (buffer != null)
        {
            // ReSharper disable once PossibleNullReferenceException
            buffer.Changed += OnBufferChanged;
        }

        // The weak messenger does not keep this tagger alive; UnregisterEvents still removes the
        // handler on dispose.
        WeakReferenceMessenger.Default.Register<IntellisenseProgressChangedMessage>(this,
            (_, intellisense) =>
            {
                // While IntelliSense is still working the cached model is kept; only completion
                // drops it.
                if (intellisense == null || intellisense.IsInProgress)
                {
                    return;
                }

                // Intellisense has resolved (and we are not supposed to take action while in progress), so
                // clear the cache. On the next GetTags call it will be repopulated with whatever Roslyn
                // workspace / code analysis is available.
                cache = null;
            });
    }

    private void UnregisterEvents()
    {
        if (buffer != null)
        {
            // ReSharper disable once PossibleNullReferenceException
            buffer.Changed -= OnBufferChanged;
        }

        WeakReferenceMessenger.Default.Unregister<IntellisenseProgressChangedMessage>(this);
    }

#pragma warning disable 67
    /// <summary>
    /// Required by ITagger
    /// </summary>
    public event EventHandler<SnapshotSpanEventArgs> TagsChanged;
#pragma warning restore 67
}
