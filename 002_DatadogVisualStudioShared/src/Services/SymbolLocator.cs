/*
 * Locates members by two routes. By name, the lookup goes through ISymbolResolver and uses the
 * symbol's first location. By signature, it fetches the VisualStudioWorkspace from the component
 * model, finds source member declarations in the named project whose name matches exactly, and
 * keeps methods whose containing type has the given simple name and whose parameter types match
 * text parsed from the signature. The Can methods answer whether a lookup would find something.
 * The GoTo methods switch to the main thread before touching editor views or showing the overload
 * picker.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;

namespace Datadog.VisualStudio.Shared.Services
{
    /// <summary>
    /// Finds members either by a resolver-formatted name or by project, class, method and parameter
    /// signature, and either reports the declaring file and zero-based line or navigates the editor
    /// there.
    /// </summary>
    internal class SymbolLocator : ISymbolLocator
    {
        private IViewFactory _viewFactory;
        private ISymbolResolver _symbolResolver;
        /// <summary>
        /// The signature text is dropped into a method stub; the doubled braces are string.Format
        /// escapes, so "(int a, string b)" becomes "void Method(int a, string b) {}", whose
        /// parameter list is then read back as syntax.
        /// </summary>
        const string MethodTemplate = @"void Method{0} {{}}";

        public SymbolLocator(IViewFactory viewFactory, ISymbolResolver symbolResolver)
        {
            _viewFactory = viewFactory;
            _symbolResolver = symbolResolver;
        }

        /// <summary>
        /// Returns null rather than throwing when the member can't be resolved or has no location;
        /// a location outside source gives a null FilePath.
        /// </summary>
        public async Task<SourceLocation> GetLocationAsync(string member)
        {
            var symbol = await _symbolResolver.ResolveAsync(member).ConfigureAwait(false);
            if (symbol == null)
            {
                return null;
            }

            // Takes the first location as is, unlike the signature overload, which picks the first
            // location in source.
            var location = symbol.Locations.FirstOrDefault();
            if (location == null)
            {
                return null;
            }

#pragma warning disable VSTHRD010 // Invoke single-threaded types on Main thread

            // Roslyn lines are zero-based, as SourceLocation lines are.
            return new SourceLocation
            {
                FilePath = location.SourceTree?.FilePath,
                Line = location.GetLineSpan().StartLinePosition.Line
            };
#pragma warning restore VSTHRD010 // Invoke single-threaded types on Main thread
        }

        /// <summary>
        /// Throws when the member or its location is missing, opens the declaring file, scrolls the
        /// declaration's line into view and selects its span.
        /// </summary>
        public async Task GoToSourceAsync(string member)
        {
            var symbol = (await _symbolResolver.ResolveAsync(member).ConfigureAwait(false)) ?? throw new SymbolNotFoundException();
            var location = symbol.Locations.FirstOrDefault() ?? throw new SourceNotFoundException();

            var documentView = await VS.Documents.OpenAsync(location.SourceTree.FilePath);
            // A document that can't be opened ends navigation quietly.
            if (documentView == null)
            {
                return;
            }

            // The text buffer and view are UI objects, so the switch must happen before reading
            // snapshots or changing the selection.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // Roslyn's zero-based line number indexes the snapshot directly, giving a line whose
            // extent is scrolled into view.
            var line = documentView.TextBuffer.CurrentSnapshot.GetLineFromLineNumber(location.GetLineSpan().StartLinePosition.Line);
            documentView.TextView?.ViewScroller.EnsureSpanVisible(line.Extent);

            var broker = documentView.TextView?.GetMultiSelectionBroker();
            if (broker == null)
            {
                return;
            }

            // The selection covers the character range Roslyn reports for the location, measured
            // in the view's current snapshot.
            var snapshotSpan = new SnapshotSpan(documentView.TextView.TextSnapshot, location.SourceSpan.Start, location.SourceSpan.Length);
            broker.SetSelection(new Selection(snapshotSpan));
        }

        /// <summary>
        /// True whenever a symbol resolves, even one with no location, so GoToSourceAsync may still
        /// throw SourceNotFoundException afterwards.
        /// </summary>
        public async Task<bool> CanGoToSourceAsync(string member)
        {
            return (await _symbolResolver.ResolveAsync(member)) != null;
        }

        /// <summary>
        /// When several candidates match, the first one wins; no match throws
        /// SymbolNotFoundException and no in-source location throws SourceNotFoundException.
        /// </summary>
        public async Task<SourceLocation> GetLocationAsync(string assemblyName, string className, string methodName, string methodSignature)
        {
            assemblyName.ThrowIfNull(nameof(assemblyName));
            className.ThrowIfNull(nameof(className));
            methodName.ThrowIfNull(nameof(methodName));
            methodSignature.ThrowIfNull(nameof(methodSignature));

            var workspace = await GetWorkspaceAsync().ConfigureAwait(false);
            var project = workspace.GetProject(assemblyName);
            var symbols = await FindSymbolsAsync(project, className, methodName, methodSignature).ConfigureAwait(false);
            var symbol = symbols?.FirstOrDefault();
            if (symbol is null)
            {
                throw new SymbolNotFoundException();
            }

            var location = symbol.Locations.FirstOrDefault(location => location.IsInSource) ?? throw new SourceNotFoundException();
            var lineSpan = location.GetLineSpan();
            var line = lineSpan.StartLinePosition.Line;
            // The path comes from the line span, and the line stays zero-based.
            return new SourceLocation(lineSpan.Path, line);
        }

        public async Task<bool> CanGoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature)
        {
            // Missing names short-circuit to false, while an empty signature is allowed and
            // matches by name and class only.
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(className) || string.IsNullOrEmpty(methodName))
            {
                return false;
            }

            try
            {
                var workspace = await GetWorkspaceAsync().ConfigureAwait(false);
                var project = workspace.GetProject(assemblyName);
                var symbols = await FindSymbolsAsync(project, className, methodName, methodSignature).ConfigureAwait(false);
                return symbols != null && symbols.Length > 0;
            }
            catch (Exception ex) when (ex is ProjectNotFoundException || ex is SymbolNotFoundException || ex is SourceNotFoundException)
            {
                return false;
            }
        }

        public async Task GoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature)
        {
            var workspace = await GetWorkspaceAsync().ConfigureAwait(false);
            var project = workspace.GetProject(assemblyName);
            var symbols = await FindSymbolsAsync(project, className, methodName, methodSignature).ConfigureAwait(false);
            if (symbols.IsNullOrEmpty())
            {
                throw new Exception("Symbol not found.");
            }

            // This is required since the picker below is a window and the following call can change
            // the active document
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // A single match navigates directly, and several matches open a picker so the user can
            // choose an overload.
            var symbol = symbols.Length == 1 ? symbols[0] : ShowSelectSymbolDialog(symbols);
            if (symbol == null)
            {
                // Null means the picker was closed without confirming a choice.
                return;
            }

            await workspace.TryGoToDefinitionAsync(symbol, project, CancellationToken.None);
        }

        /// <summary>
        /// The picker preselects the first candidate, and only an explicit true from ShowModal
        /// returns the selection; the as cast yields null if the selected item is not a symbol.
        /// </summary>
        private Microsoft.CodeAnalysis.ISymbol ShowSelectSymbolDialog(Microsoft.CodeAnalysis.ISymbol[] symbols)
        {
            var view = _viewFactory.Create<ISelectSymbolView>();
            view.Items = symbols;
            view.SelectedItem = symbols[0];
            var result = view.ShowModal();
            return result != true ? null : view.SelectedItem as Microsoft.CodeAnalysis.ISymbol;
        }

        /// <summary>
        /// Searches member declarations in the project's source for an exact name match, then keeps
        /// method symbols whose containing symbol's simple name equals className, so "OrderService"
        /// matches a type of that name in any namespace.
        /// </summary>
        private async Task<Microsoft.CodeAnalysis.ISymbol[]> FindSymbolsAsync(Microsoft.CodeAnalysis.Project project, string className, string methodName, string methodSignature)
        {
            var symbols = await SymbolFinder.FindSourceDeclarationsAsync(project, name => name == methodName, Microsoft.CodeAnalysis.SymbolFilter.Member).ConfigureAwait(false);
            if (symbols.IsNullOrEmpty())
            {
                return Array.Empty<Microsoft.CodeAnalysis.ISymbol>();
            }

            if (string.IsNullOrEmpty(methodSignature))
            {
                return symbols.Where(s => s is Microsoft.CodeAnalysis.IMethodSymbol && s.ContainingSymbol.Name == className).ToArray();
            }

            var tree = CSharpSyntaxTree.ParseText(string.Format(MethodTemplate, methodSignature));
            var fileRoot = await tree.GetRootAsync().ConfigureAwait(false);
            // Text that doesn't yield a local function statement is rejected with a plain
            // Exception rather than a not-found exception.
            var methodSyntax = fileRoot.DescendantNodes().OfType<LocalFunctionStatementSyntax>().FirstOrDefault() ?? throw new Exception($"Invalid method signature: '{methodSignature}'.");
            return symbols.Where(s =>
            {
                if (s is Microsoft.CodeAnalysis.IMethodSymbol methodSymbol)
                {
                    return s.ContainingSymbol.Name == className && HasSimilarSignature(methodSymbol, methodSyntax);
                }

                return false;
            }).ToArray();
        }

        /// <summary>
        /// Compares parameter count and then, position by position, the first whitespace-separated
        /// token on each side; for "(int count, string name)" the syntax side gives ["int",
        /// "string"], and parameter names are never compared.
        /// </summary>
        private static bool HasSimilarSignature(Microsoft.CodeAnalysis.IMethodSymbol methodSymbol, LocalFunctionStatementSyntax syntax)
        {
            if (methodSymbol == null || syntax == null)
            {
                return false;
            }

            // Split() with no arguments splits on whitespace, and First keeps the leading token,
            // dropping the parameter name.
            var parametersTypes = syntax.ParameterList.Parameters.Select(parameter => parameter.ToString().Split().First()).ToArray();
            if (methodSymbol.Parameters.Length != parametersTypes.Length)
            {
                return false;
            }

            for (int i = 0; i < parametersTypes.Length; i++)
            {
                if (parametersTypes[i] != methodSymbol.Parameters[i].ToString().Split().First())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The workspace is fetched again on every call; nothing is cached in this class.
        /// </summary>
        private static async Task<VisualStudioWorkspace> GetWorkspaceAsync()
        {
            var componentModel = await VS.GetServiceAsync<SComponentModel, IComponentModel>().ConfigureAwait(false);
            return componentModel.GetService<VisualStudioWorkspace>();
        }
    }
}
