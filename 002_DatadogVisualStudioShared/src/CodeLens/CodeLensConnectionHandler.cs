using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.CodeLens.Shared;
using StreamJsonRpc;

namespace Datadog.VisualStudio.Shared.CodeLens
{
    /// <summary>
    /// Visual Studio's end of the channel to the CodeLens process. Each data point there connects to the
    /// pipe named after this process and registers its id; when code insights change, every registered
    /// data point is told to refresh. The insights counted for a data point are kept here until its
    /// details are shown, and dropped when its connection closes.
    /// </summary>
    public class CodeLensConnectionHandler : IRemoteVisualStudio
    {
        private static readonly ConcurrentDictionary<Guid, IReadOnlyCollection<CodeInsight>> detailsData = new ConcurrentDictionary<Guid, IReadOnlyCollection<CodeInsight>>();
        private static readonly ConcurrentDictionary<Guid, CodeLensConnectionHandler> dataPoints = new ConcurrentDictionary<Guid, CodeLensConnectionHandler>();

        private readonly JsonRpc rpc;
        private Guid dataPointId;

        private CodeLensConnectionHandler(Stream stream)
        {
            rpc = new JsonRpc(stream);
            rpc.AddLocalRpcTarget(this);
            rpc.Disconnected += (_, _) =>
            {
                dataPoints.TryRemove(dataPointId, out _);
                detailsData.TryRemove(dataPointId, out _);
            };
            rpc.StartListening();
        }

        public static void StoreDetailsData(Guid dataPointId, IReadOnlyCollection<CodeInsight> insights)
        {
            detailsData[dataPointId] = insights;
        }

        public static IReadOnlyCollection<CodeInsight> GetDetailsData(Guid dataPointId)
        {
            return detailsData.TryGetValue(dataPointId, out var insights) ? insights : null;
        }

        /// <summary>
        /// Accepts data point connections until cancelled; started once by the package.
        /// </summary>
        public static async Task StartListeningAsync(CancellationToken cancellationToken)
        {
            // The static dictionary is the recipient so the weak registration lives as long as the process.
            WeakReferenceMessenger.Default.Register<CodeInsightsChangedMessage>(dataPoints, (_, _) => RefreshDataPoints());

            var pipeName = PipeName.Get(Process.GetCurrentProcess().Id);
            while (!cancellationToken.IsCancellationRequested)
            {
                var stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await stream.WaitForConnectionAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    stream.Dispose();
                    break;
                }

                _ = new CodeLensConnectionHandler(stream);
            }

            WeakReferenceMessenger.Default.Unregister<CodeInsightsChangedMessage>(dataPoints);
        }

        /// <summary>
        /// Tells every registered data point to ask for its insights again.
        /// </summary>
        public static void RefreshDataPoints()
        {
            foreach (var dataPoint in dataPoints.Values)
            {
                _ = dataPoint.rpc.NotifyAsync(nameof(IRemoteCodeLens.Refresh));
            }
        }

        public void RegisterCodeLensDataPoint(Guid id)
        {
            dataPointId = id;
            dataPoints[id] = this;
        }
    }
}
