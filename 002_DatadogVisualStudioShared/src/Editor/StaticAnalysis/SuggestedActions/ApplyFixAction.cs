/*
 * Applies a static-analysis fix to a text buffer as a suggested action. Invoke first asks
 * HasInvalidEditOffset to check every edit's positions against the current snapshot, and stops if
 * any fails. Otherwise it turns each edit's line and column into an absolute offset with GetOffset
 * and queues all edits on one ITextEdit.
 */
using System.Linq;
using System.Threading;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Text;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions
{
    internal class ApplyFixAction : BaseSuggestedAction
    {
        private ITextBuffer textBuffer;
        private StaticAnalysisViolationFix fix;

        public ApplyFixAction(ITextBuffer textBuffer, StaticAnalysisViolationFix fix)
        {
            this.textBuffer = textBuffer;
            this.fix = fix;
        }

        public override string DisplayText => fix.Description;

        public override void Invoke(CancellationToken cancellationToken)
        {
            // Checking every edit before creating the text edit means one out-of-range edit leaves
            // the buffer untouched.
            if (HasInvalidEditOffset())
            {
                return;
            }

            // Edits go into one text edit, applied once. Each offset is computed from the snapshot
            // before the fix, which stays current until Apply.
            using var textEdit = textBuffer.CreateEdit();
            foreach (var edit in fix.Edits)
            {
                // Edit types are matched by exact, case-sensitive strings, and an edit whose type
                // matches none of the three is skipped.
                if (edit.EditType == "ADD")
                {
                    textEdit.Insert(GetOffset(textBuffer, edit.Start), edit.Content);
                }

                if (edit.EditType == "UPDATE")
                {
                    var span = Span.FromBounds(GetOffset(textBuffer, edit.Start), GetOffset(textBuffer, edit.End));
                    textEdit.Replace(span, edit.Content);
                }

                if (edit.EditType == "REMOVE")
                {
                    var span = Span.FromBounds(GetOffset(textBuffer, edit.Start), GetOffset(textBuffer, edit.End));
                    textEdit.Delete(span);
                }
            }

            textEdit.Apply();
        }

        public override Microsoft.VisualStudio.Imaging.Interop.ImageMoniker IconMoniker => Microsoft.VisualStudio.Imaging.KnownMonikers.IntellisenseLightBulb;

        /// <summary>
        /// Adds the adjusted column to the start position of the adjusted line. For example, a line
        /// starting at 120 with an adjusted column of 4 gives offset 124.
        /// </summary>
        private int GetOffset(ITextBuffer textBuffer, StaticAnalysisPosition position)
        {
            var lineNumber = AdjustOffset(position.Line);
            var charOffset = AdjustOffset(position.Col);

            return textBuffer.CurrentSnapshot.GetLineFromLineNumber(lineNumber).Start.Position + charOffset;
        }

        private bool HasInvalidEditOffset()
        {
            int documentLastPosition;
            // This starts as true, so if a line lookup throws one of the caught exceptions, the
            // fix is reported as invalid.
            var faultyEditsExists = true;

            try
            {
                // Example: a 50-character buffer allows offsets 0 to 50, the end of the buffer.
                documentLastPosition = textBuffer.CurrentSnapshot.Length;

                // Any stops at the first faulty edit. An empty Edits list gives false, so the fix
                // counts as valid.
                faultyEditsExists = fix.Edits.Any(edit =>
                {
                    // An insert only needs a start position, so End is not checked for ADD.
                    if (edit.EditType == "ADD")
                    {
                        int? startPos = GetOffset(textBuffer, edit.Start);

                        if (startPos < 0 || startPos > documentLastPosition)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // For UPDATE, REMOVE or an unknown type, a missing Start or End counts as
                        // faulty.
                        int? startPos = edit.Start == null ? null : GetOffset(textBuffer, edit.Start);
                        int? endPos = edit.End == null ? null : GetOffset(textBuffer, edit.End);

                        if (startPos == null || endPos == null || startPos < 0 || endPos < 0 || startPos > documentLastPosition || endPos > documentLastPosition)
                        {
                            return true;
                        }
                    }

                    return false;
                });
            }
            catch (System.IndexOutOfRangeException)
            {
                // Ignored
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // Ignored
            }

            return faultyEditsExists;
        }
    }
}
