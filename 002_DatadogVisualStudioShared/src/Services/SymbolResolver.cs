/*
 * Resolves member names to Roslyn symbols across the current solution, searching compilable
 * projects in order and returning the first symbol that a project's compilation resolves. Hits are
 * cached by name for the lifetime of the instance, while misses are not cached and are searched
 * again on each call. The workspace is fetched on first use and kept.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using Community.VisualStudio.Toolkit;

using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Extensions;
using Datadog.VisualStudio.Core.Services;

using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.LanguageServices;

namespace Datadog.VisualStudio.Shared.Services
{
    public class SymbolResolver : ISymbolResolver
    {
        /// <summary>
        /// Entries are never removed here, so later calls return the first symbol found even after
        /// the solution changes.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISymbol> Symbols = new ConcurrentDictionary<string, ISymbol>();
        private VisualStudioWorkspace workspace;

        public async Task<ISymbol> ResolveAsync(string memberName)
        {
            if (Symbols.TryGetValue(memberName, out var symbol))
            {
                return symbol;
            }

            if (workspace == null)
            {
                // If no workspace is available, this throws and leaves the field null, so the next
                // call tries again.
                workspace = await GetWorkspaceAsync() ?? throw new WorkspaceNotFoundException();
            }

            var solution = workspace.CurrentSolution ?? throw new SolutionNotFoundException();
            foreach (var project in solution.Projects.Where(project => project.SupportsCompilation))
            {
                var compilation = await project.GetCompilationAsync();
                if (compilation != null)
                {
                    symbol = compilation.Resolve(memberName);
                    if (symbol != null)
                    {
                        // If two calls race, GetOrAdd keeps whichever symbol was stored first, and
                        // both callers receive that one.
                        return Symbols.GetOrAdd(memberName, symbol);
                    }
                }
            }

            return null;
        }

        private async Task<VisualStudioWorkspace> GetWorkspaceAsync()
        {
            var componentModel = await VS.GetServiceAsync<SComponentModel, IComponentModel>();
            return componentModel?.GetService<VisualStudioWorkspace>();
        }
    }
}
