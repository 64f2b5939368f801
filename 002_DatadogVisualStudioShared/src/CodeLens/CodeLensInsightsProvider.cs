/*
 * Answers CodeLens requests for C# code by resolving the request's project and document IDs to a
 * Roslyn document, mapping the requested text span to the line range of its enclosing syntax node,
 * and asking an insights manager for insights on those lines. HasCodeInsightsAsync only reports
 * whether any exist. GetCodeInsightsAsync also stores the list under the request's data point ID,
 * which is where the details view factory reads it back. The insights manager is resolved from the
 * package's service provider on the first lookup and kept in a static field shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.CodeLens.Shared;
using Datadog.VisualStudio.Extension.VS2022;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Language.CodeLens;
using Microsoft.VisualStudio.Utilities;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Shared.CodeLens
{
    // Monitor CodeLens requests and send responses
    [Export(typeof(ICodeLensCallbackListener))]
    [ContentType("CSharp")]
    internal class CodeLensInsightsProvider : ICodeLensCallbackListener, ICodeLensInsightsProvider
    {
        /// <summary>
        /// Static, so it is shared across provider instances; it stays null until the first request
        /// that resolves a document.
        /// </summary>
        private static ICodeInsightsManager codeInsightsManager;

        /// <summary>
        /// Filled in by MEF on import and used only to look up documents in the current solution.
        /// </summary>
        [Import]
        internal VisualStudioWorkspace Workspace;

        public Task<bool> IsCodeInsightsEnabled()
        {
            // No setting is consulted; insights are always reported as enabled.
            return Task.FromResult(true);
        }

        public async Task<bool> HasCodeInsightsAsync(CheckInsightsRequest request, CancellationToken cancellationToken)
        {
            var insights = await GetCodeInsightsForSpanAsync(request, cancellationToken);
            // Treats a null result and an empty one alike as having no insights.
            return insights != null && insights.Count > 0;
        }

        public async Task<GetInsightsResponse> GetCodeInsightsAsync(GetInsightsRequest request, CancellationToken cancellationToken)
        {
            try
            {
                var insights = await GetCodeInsightsForSpanAsync(request, cancellationToken);
                // Stored even when the list is null or empty, keyed by DataPointId;
                // ViewElementFactory calls GetDetailsData with the same ID to build the details
                // view.
                CodeLensConnectionHandler.StoreDetailsData(request.DataPointId, insights);

                // InsightsCount is null rather than zero when the manager returned null.
                return new GetInsightsResponse { InsightsCount = insights?.Count };
            }
            catch (Exception ex)
            {
                // Any failure, including a missing insights manager service, is logged and turned
                // into an empty response instead of propagating to CodeLens.
                ex.Log();
                return GetInsightsResponse.Empty;
            }
        }

        private async Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsForSpanAsync(BaseInsightsRequest request, CancellationToken cancellationToken)
        {
            // If the document can't be resolved, an empty collection is returned and the insights
            // manager is never resolved.
            if (GetDocument(request, out var document))
            {
                var methodLineSpan = await GetFileLinePositionSpanAsync(request, document, cancellationToken);

                if (codeInsightsManager == null)
                {
                    codeInsightsManager = await GetCodeInsightsManagerAsync();
                }

                return codeInsightsManager.GetCodeInsights(request.FilePath, methodLineSpan.StartLinePosition.Line, methodLineSpan.EndLinePosition.Line, CodeInsightVisibility.CodeLens);
            }
            else
            {
                return Array.Empty<CodeInsight>();
            }
        }

        private bool GetDocument(BaseInsightsRequest request, out Document document)
        {
            // Both IDs must parse as GUIDs; otherwise the method returns false with a null
            // document.
            if (Guid.TryParse(request.ProjectId, out var projectId) && Guid.TryParse(request.DocumentId, out var documentId))
            {
                var id = DocumentId.CreateFromSerialized(ProjectId.CreateFromSerialized(projectId), documentId);
                // Returns null when the document is not part of the workspace's current solution,
                // which makes GetDocument return false.
                document = Workspace.CurrentSolution.GetDocument(id);

                return document != null;
            }

            document = null;
            return false;
        }

        private static async Task<FileLinePositionSpan> GetFileLinePositionSpanAsync(BaseInsightsRequest request, Document document, CancellationToken cancellationToken)
        {
            var syntaxRoot = await document.GetSyntaxRootAsync(cancellationToken);
            var textSpan = new TextSpan(request.Start, request.Length);

            // FindNode returns the smallest node that fully contains the span, so its location
            // covers the whole member the CodeLens is attached to.
            var node = syntaxRoot.FindNode(textSpan);
            var location = node.GetLocation();

            // The mapped span honours any #line directives in the source.
            return location.GetMappedLineSpan();
        }

        private static async Task<ICodeInsightsManager> GetCodeInsightsManagerAsync()
        {
            // GetRequiredService throws if ICodeInsightsManager is not registered;
            // GetCodeInsightsAsync catches and logs that.
            var serviceProvider = await VS.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();
            return serviceProvider.GetRequiredService<ICodeInsightsManager>();
        }
    }
}
