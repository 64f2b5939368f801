// Plain stand-in for the editor-features text extension methods (Roslyn's link between editor buffers and
// workspaces), which no package serves: each buffer gets one text container, and the workspace that opened a
// document on that container is found through Roslyn's own registry.
using Microsoft.VisualStudio.Text;

namespace Microsoft.CodeAnalysis.Text;

public static class TextExtensions
{
    /// <summary>The workspace that has a document open on this buffer; null when none has.</summary>
    public static Workspace GetWorkspace(this ITextBuffer buffer)
    {
        return Workspace.TryGetWorkspace(ContainerOf(buffer), out var workspace) ? workspace : null;
    }

    /// <summary>
    /// The document open on the snapshot's buffer in its current project context, with the snapshot's text; null
    /// when no workspace has the buffer open.
    /// </summary>
    public static Document GetOpenDocumentInCurrentContextWithChanges(this ITextSnapshot snapshot)
    {
        var container = ContainerOf(snapshot.TextBuffer);
        if (!Workspace.TryGetWorkspace(container, out var workspace))
        {
            return null;
        }

        var documentId = workspace.GetDocumentIdInCurrentContext(container);
        var document = documentId is null ? null : workspace.CurrentSolution.GetDocument(documentId);
        return document?.WithText(SourceText.From(snapshot.GetText()));
    }

    /// <summary>The one text container of this buffer, which a workspace opens documents on.</summary>
    private static SourceTextContainer ContainerOf(ITextBuffer buffer)
    {
        return buffer.Properties.GetOrCreateSingletonProperty(() => new TextBufferContainer(buffer));
    }

    private sealed class TextBufferContainer : SourceTextContainer
    {
        private readonly ITextBuffer buffer;

        public TextBufferContainer(ITextBuffer buffer)
        {
            this.buffer = buffer;
            buffer.Changed += (_, e) => TextChanged?.Invoke(this, new TextChangeEventArgs(
                SourceText.From(e.Before.GetText()),
                SourceText.From(e.After.GetText()),
                e.Changes.Select(change => new TextChangeRange(new TextSpan(change.OldPosition, change.OldLength), change.NewLength))));
        }

        public override SourceText CurrentText => SourceText.From(buffer.CurrentSnapshot.GetText());

        public override event EventHandler<TextChangeEventArgs> TextChanged;
    }
}
