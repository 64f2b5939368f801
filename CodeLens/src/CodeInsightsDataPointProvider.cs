using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.CodeLens.Shared;
using Microsoft.VisualStudio.Language.CodeLens;
using Microsoft.VisualStudio.Language.CodeLens.Remoting;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.CodeLens
{
    /// <summary>
    /// Runs in the CodeLens process and gives each C# member a data point that shows its code insights,
    /// as long as Visual Studio reports code insights as enabled.
    /// </summary>
    [Export(typeof(IAsyncCodeLensDataPointProvider))]
    [Name(Id)]
    [ContentType("CSharp")]
    [Priority(210)]
    public class CodeInsightsDataPointProvider : IAsyncCodeLensDataPointProvider
    {
        internal const string Id = "DatadogCodeInsights";

        private readonly Lazy<ICodeLensCallbackService> callbackService;

        [ImportingConstructor]
        public CodeInsightsDataPointProvider(Lazy<ICodeLensCallbackService> callbackService)
        {
            this.callbackService = callbackService;
        }

        public Task<bool> CanCreateDataPointAsync(CodeLensDescriptor descriptor, CodeLensDescriptorContext descriptorContext, CancellationToken token)
        {
            return callbackService.Value.InvokeAsync<bool>(this, nameof(ICodeLensInsightsProvider.IsCodeInsightsEnabled), cancellationToken: token);
        }

        public Task<IAsyncCodeLensDataPoint> CreateDataPointAsync(CodeLensDescriptor descriptor, CodeLensDescriptorContext descriptorContext, CancellationToken token)
        {
            var dataPoint = new CodeInsightsDataPoint(callbackService.Value, descriptor);

            // The pipe is named after the Visual Studio process that shows the indicator. The data point
            // works without it and registers once the package is listening, so creation does not wait.
            var visualStudioProcessId = Convert.ToInt32(descriptorContext.Properties[PredefinedCodeLensDescriptorContextPropertyNames.VisualStudioProcessId]);
            _ = dataPoint.ConnectAsync(visualStudioProcessId, CancellationToken.None);
            return Task.FromResult<IAsyncCodeLensDataPoint>(dataPoint);
        }
    }
}
