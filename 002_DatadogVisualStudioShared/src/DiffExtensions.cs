using DiffPlex.DiffBuilder.Model;

namespace Datadog.VisualStudio.Shared;

internal static class DiffExtensions
{
    /// <summary>
    /// Follows a line of the old text into the new text of a side-by-side diff, whose two panes
    /// are aligned row by row. Returns null when the line was deleted or does not exist. With
    /// zeroBased, the line numbers in and out count from 0; otherwise from 1.
    /// </summary>
    public static int? FindLine(this SideBySideDiffModel diff, int line, bool zeroBased)
    {
        var offset = zeroBased ? 1 : 0;
        var oldLines = diff.OldText.Lines;
        for (var i = 0; i < oldLines.Count && i < diff.NewText.Lines.Count; i++)
        {
            if (oldLines[i].Position == line + offset)
            {
                var newLine = diff.NewText.Lines[i];
                return newLine.Type is ChangeType.Unchanged or ChangeType.Modified ? newLine.Position - offset : null;
            }
        }

        return null;
    }
}
