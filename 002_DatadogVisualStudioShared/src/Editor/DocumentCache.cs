/*
 * Bundles the Roslyn data for an open editor buffer at one snapshot. TryResolveAsync finds the
 * buffer's workspace and the document matching the snapshot, awaits its syntax root and semantic
 * model, and returns them together with the snapshot. It returns null when no document exists or
 * when any step throws.
 */
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;

namespace Datadog.VisualStudio.Shared.Editor
{
    internal class DocumentCache
    {
        /// <summary>
        /// Records which text version the Roslyn data was computed from.
        /// </summary>
        public ITextSnapshot Snapshot { get; set; }

        public Workspace Workspace { get; set; }

        public Document Document { get; set; }

        public SemanticModel SemanticModel { get; set; }

        public SyntaxNode SyntaxRoot { get; set; }

        public static async Task<DocumentCache> TryResolveAsync(ITextBuffer buffer, ITextSnapshot snapshot)
        {
            try
            {
                var workspace = buffer.GetWorkspace();
                // Yields the document with this snapshot's text applied, or null when the buffer
                // is not part of a workspace.
                var document = snapshot.GetOpenDocumentInCurrentContextWithChanges();

                if (document == null)
                {
                    return null;
                }

                // Both are awaited without a cancellation token, so resolution runs to completion
                // once started.
                var syntaxRoot = await document.GetSyntaxRootAsync();
                var semanticModel = await document.GetSemanticModelAsync();

                return new DocumentCache
                {
                    Workspace = workspace,
                    Document = document,
                    SemanticModel = semanticModel,
                    SyntaxRoot = syntaxRoot,
                    Snapshot = snapshot
                };
            }
            catch
            {
                // This will fail for any context besides a text buffer for a solution - not important.
                return null;
            }
        }
    }
}
