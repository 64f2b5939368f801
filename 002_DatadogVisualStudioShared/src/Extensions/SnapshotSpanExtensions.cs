using System.Collections.Generic;
using Microsoft.VisualStudio.Text;

namespace Datadog.VisualStudio.Shared.Extensions;

/// <summary>
/// Extension methods for editor snapshot spans.
/// </summary>
internal static class SnapshotSpanExtensions
{
    /// <summary>
    /// Yields each line that any of the spans touches, once and in order, so spans covering lines
    /// 2–3 and 3–5 give lines 2, 3, 4 and 5.
    /// </summary>
    public static IEnumerable<ITextSnapshotLine> GetIntersectingLines(this NormalizedSnapshotSpanCollection spans)
    {
        var lastLine = -1;
        foreach (var span in spans)
        {
            var snapshot = span.Snapshot;
            var first = System.Math.Max(snapshot.GetLineNumberFromPosition(span.Start), lastLine + 1);
            // The end is exclusive, so a span that ends where a line starts does not touch it.
            lastLine = snapshot.GetLineNumberFromPosition(span.Length > 0 ? span.End.Position - 1 : span.End.Position);

            for (var lineNumber = first; lineNumber <= lastLine; lineNumber++)
            {
                yield return snapshot.GetLineFromLineNumber(lineNumber);
            }
        }
    }
}
