using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.CodeLens.Shared;
using Microsoft.VisualStudio.Language.CodeLens;
using Microsoft.VisualStudio.Language.CodeLens.Remoting;
using Microsoft.VisualStudio.Threading;
using StreamJsonRpc;

namespace Datadog.VisualStudio.CodeLens
{
    /// <summary>
    /// The code insights indicator of one member. It registers its id with Visual Studio over the pipe,
    /// which calls <see cref="Refresh"/> when code insights change; the count and the details are
    /// asked of Visual Studio's <see cref="ICodeLensInsightsProvider"/> through the callback service.
    /// </summary>
    public class CodeInsightsDataPoint : IAsyncCodeLensDataPoint, IRemoteCodeLens, IDisposable
    {
        private readonly ICodeLensCallbackService callbackService;
        private readonly Guid id = Guid.NewGuid();
        private JsonRpc visualStudio;

        public CodeInsightsDataPoint(ICodeLensCallbackService callbackService, CodeLensDescriptor descriptor)
        {
            this.callbackService = callbackService;
            Descriptor = descriptor;
        }

        public event AsyncEventHandler InvalidatedAsync;

        public CodeLensDescriptor Descriptor { get; }

        public async Task ConnectAsync(int visualStudioProcessId, CancellationToken cancellationToken)
        {
            var stream = new NamedPipeClientStream(".", PipeName.Get(visualStudioProcessId), PipeDirection.InOut, PipeOptions.Asynchronous);
            await stream.ConnectAsync(cancellationToken);
            visualStudio = JsonRpc.Attach(stream, this);
            await visualStudio.InvokeWithCancellationAsync(nameof(IRemoteVisualStudio.RegisterCodeLensDataPoint), new object[] { id }, cancellationToken);
        }

        public void Refresh()
        {
            _ = InvalidatedAsync?.InvokeAsync(this, EventArgs.Empty);
        }

        public async Task<CodeLensDataPointDescriptor> GetDataAsync(CodeLensDescriptorContext descriptorContext, CancellationToken token)
        {
            var hasInsights = await callbackService.InvokeAsync<bool>(this, nameof(ICodeLensInsightsProvider.HasCodeInsightsAsync), new object[] { CreateRequest<CheckInsightsRequest>(descriptorContext) }, token);
            if (!hasInsights)
            {
                // No indicator for a member without insights.
                return null;
            }

            var request = CreateRequest<GetInsightsRequest>(descriptorContext);
            request.DataPointId = id;
            var response = await callbackService.InvokeAsync<GetInsightsResponse>(this, nameof(ICodeLensInsightsProvider.GetCodeInsightsAsync), new object[] { request }, token);
            if (response.InsightsCount is not int count)
            {
                return null;
            }

            return new CodeLensDataPointDescriptor
            {
                Description = count == 1 ? "1 code insight" : $"{count} code insights",
                TooltipText = "Code insights",
                IntValue = count
            };
        }

        public Task<CodeLensDetailsDescriptor> GetDetailsAsync(CodeLensDescriptorContext descriptorContext, CancellationToken token)
        {
            // Visual Studio shows these details through its view element factory, from the insights it
            // stored under this data point's id when it counted them.
            return Task.FromResult(new CodeLensDetailsDescriptor
            {
                Headers = Array.Empty<CodeLensDetailHeaderDescriptor>(),
                Entries = Array.Empty<CodeLensDetailEntryDescriptor>(),
                CustomData = new[] { new CodeLensDetails(id) }
            });
        }

        public void Dispose()
        {
            visualStudio?.Dispose();
        }

        private T CreateRequest<T>(CodeLensDescriptorContext descriptorContext) where T : BaseInsightsRequest, new()
        {
            // Roslyn puts the ids of the member's document and project in the context.
            descriptorContext.Properties.TryGetValue("RoslynDocumentIdGuid", out var documentId);
            descriptorContext.Properties.TryGetValue("RoslynProjectIdGuid", out var projectId);
            return new T
            {
                FilePath = Descriptor.FilePath,
                Start = descriptorContext.ApplicableSpan?.Start ?? 0,
                Length = descriptorContext.ApplicableSpan?.Length ?? 0,
                DocumentId = documentId?.ToString(),
                ProjectId = projectId?.ToString()
            };
        }
    }
}
