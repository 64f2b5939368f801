/*
 * Builds the suppress submenu for one violation and the edits that insert a no-dd-sa suppression
 * comment on the line above the code. SuppressRuleAction nests two choices: an in-source action
 * that edits the buffer, and a configuration-file action. Each comment-writing action either
 * reuses a marker comment already on the previous line or opens a new line there. It then copies
 * the code line's indentation and writes the comment sign for the language detected from the file
 * name, followed by the marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal class SuppressRuleAction : BaseSuggestedAction
{
    private readonly StaticAnalysisViolation violation;
    private readonly Microsoft.VisualStudio.Text.SnapshotSpan range;

    public SuppressRuleAction(StaticAnalysisViolation violation, Microsoft.VisualStudio.Text.SnapshotSpan range)
    {
        this.violation = violation;
        this.range = range;
    }

    public override bool HasActionSets => true;

    public override string DisplayText => $"Suppress '{violation.RuleName}'";

    public override void Invoke(CancellationToken cancellationToken)
    {
        // Not used
    }

    public override Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(
            new[]
            {
                new SuggestedActionSet(
                    "CodeFix",
                    GetSuggestedActions())
            }.AsEnumerable());
    }

    public IEnumerable<BaseSuggestedAction> GetSuggestedActions()
    {
        yield return new SuppressRuleInSourceAction(violation, range.Snapshot.TextBuffer);
        yield return new SuppressRuleInFileAction(violation.RuleName);
    }
}

internal class SuppressRuleInSourceAction : BaseSuggestedAction
{
    private const char Whitespace = ' ';
    private const string Comment = "no-dd-sa";

    private readonly ITextBuffer textBuffer;
    private readonly StaticAnalysisViolation violation;

    public SuppressRuleInSourceAction(StaticAnalysisViolation violation, ITextBuffer textBuffer)
    {
        this.textBuffer = textBuffer;
        this.violation = violation;
    }

    public override string DisplayText => "in Source";

    public override void Invoke(CancellationToken cancellationToken)
    {
        // The violation's line and column go through AdjustOffset before being resolved against
        // the current snapshot; only the line containing that position is used afterwards.
        var position = textBuffer.CurrentSnapshot.GetLineFromLineNumber(AdjustOffset(violation.Start.Line))
                                 .Start.Position
                     + AdjustOffset(violation.Start.Col);

        var line = textBuffer.CurrentSnapshot.GetLineFromPosition(position);
        var commentSign = GetCommentSign();
        // The first line has no previous line to check, so a line break is inserted at its start.
        // This pushes the code down and leaves an empty first line at position 0 for the comment.
        if (line.LineNumber == 0)
        {
            textBuffer.Insert(line.Start.Position, GetNewLineText(new SnapshotPoint(textBuffer.CurrentSnapshot, line.Start.Position)));
        }
        else
        {
            var prevLine = textBuffer.CurrentSnapshot.GetLineFromLineNumber(line.LineNumber - 1);
            var prevLineText = prevLine.GetText();
            // A line above that already has a comment sign and the suppression marker gets this
            // rule appended with a comma instead of a new comment line; a bare marker already
            // suppresses every rule and is left as it is.
            if (prevLineText.Contains(commentSign) && prevLineText.Contains(Comment))
            {
                // Insert after "//" "no-dd-sa:rule"
                if (prevLineText.Contains($"{Comment}:"))
                {
                    // With rule b and a previous line of <sign>no-dd-sa:a, the line becomes
                    // <sign>no-dd-sa:a,b, because the text is appended at the line's end. The
                    // checks match the marker anywhere on that line.
                    textBuffer.Insert(prevLine.End.Position, $",{violation.RuleName}");
                }

                return;
            }
            else
            {
                // The inserted break copies the previous line's own break, so both have the same
                // length. The code line's old start position therefore falls exactly at the start
                // of the new empty line, which is where the comment goes.
                textBuffer.Insert(prevLine.End.Position, GetNewLineText(new SnapshotPoint(textBuffer.CurrentSnapshot, prevLine.End.Position)));
            }
        }

        var indentation = line.GetText().GetIndentationLength();

        // With an indentation of 4 and rule r, this writes four spaces, the comment sign, then
        // no-dd-sa:r, so the comment lines up with the code below it.
        textBuffer.Insert(line.Start.Position, $"{string.Concat(Enumerable.Repeat(Whitespace, indentation))}{commentSign}{Comment}:{violation.RuleName}");
    }

    private string GetCommentSign() =>
        LanguageUtils.GetCommentSign(LanguageUtils.ParseFromFileName(textBuffer.GetFileName()));

    private string GetNewLineText(SnapshotPoint point)
    {
        var containingLine = point.GetContainingLine();
        // Reusing the line's own break keeps the file's line-ending style; a line with no break,
        // such as the last one, falls back to Environment.NewLine.
        return containingLine.LineBreakLength > 0 ? containingLine.GetLineBreakText() : Environment.NewLine;
    }
}

internal class SuppressAllAction : BaseSuggestedAction
{
    private const char Whitespace = ' ';
    private const string Comment = "no-dd-sa";

    private readonly Microsoft.VisualStudio.Text.SnapshotSpan range;
    private readonly ITextBuffer textBuffer;

    public SuppressAllAction(Microsoft.VisualStudio.Text.SnapshotSpan range)
    {
        this.range = range;
        textBuffer = range.Snapshot.TextBuffer;
    }

    public override string DisplayText => "Suppress all warnings for this line";

    public override void Invoke(CancellationToken cancellationToken)
    {
        // Unlike the in-source action, this takes the target line from the span's start rather
        // than from a violation position.
        var line = range.Start.GetContainingLine();
        var commentSign = GetCommentSign();
        if (line.LineNumber == 0)
        {
            textBuffer.Insert(line.Start.Position, GetNewLineText(new SnapshotPoint(textBuffer.CurrentSnapshot, line.Start.Position)));
        }
        else
        {
            var prevLine = textBuffer.CurrentSnapshot.GetLineFromLineNumber(line.LineNumber - 1);
            var prevLineText = prevLine.GetText();
            if (prevLineText.Contains(commentSign) && prevLineText.Contains(Comment))
            {
                var indexOfCommentStart = prevLineText.IndexOf(commentSign);
                // Replaces everything from the comment sign to the end of the previous line with
                // the bare marker. So <sign>no-dd-sa:a,b becomes <sign>no-dd-sa, which covers all
                // rules.
                textBuffer.Replace(new Span(prevLine.Start.Position + indexOfCommentStart, prevLine.Length - indexOfCommentStart), $"{commentSign}{Comment}");
                return;
            }
            else
            {
                textBuffer.Insert(prevLine.End.Position, GetNewLineText(new SnapshotPoint(textBuffer.CurrentSnapshot, prevLine.End.Position)));
            }
        }

        var indentation = line.GetText().GetIndentationLength();

        textBuffer.Insert(line.Start.Position, $"{string.Concat(Enumerable.Repeat(Whitespace, indentation))}{commentSign}{Comment}");
    }

    private string GetCommentSign() =>
        LanguageUtils.GetCommentSign(LanguageUtils.ParseFromFileName(textBuffer.GetFileName()));

    private string GetNewLineText(SnapshotPoint point)
    {
        var containingLine = point.GetContainingLine();
        return containingLine.LineBreakLength > 0 ? containingLine.GetLineBreakText() : Environment.NewLine;
    }
}
