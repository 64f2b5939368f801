// Plain stand-in for Visual Studio's own VisualStudioWorkspace (its Roslyn workspace of the open solution), which
// no package serves. Visual Studio creates the instance; this class only gives the extension the type it imports.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;

namespace Microsoft.VisualStudio.LanguageServices;

public abstract class VisualStudioWorkspace : Workspace
{
    protected VisualStudioWorkspace(HostServices hostServices)
        : base(hostServices, WorkspaceKind.Host)
    {
    }

    /// <summary>
    /// Opens the document that declares <paramref name="symbol"/> in <paramref name="project"/>'s solution. False
    /// when the symbol has no source there or this workspace cannot open documents.
    /// </summary>
    public virtual Task<bool> TryGoToDefinitionAsync(ISymbol symbol, Project project, CancellationToken cancellationToken)
    {
        var tree = symbol.Locations.FirstOrDefault(location => location.IsInSource)?.SourceTree;
        var document = tree is null ? null : project.Solution.GetDocument(tree);
        if (document is null || !CanOpenDocuments)
        {
            return Task.FromResult(false);
        }

        OpenDocument(document.Id, activate: true);
        return Task.FromResult(true);
    }
}
