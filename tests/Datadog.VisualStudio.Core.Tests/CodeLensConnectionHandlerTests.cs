/*
 * Connects to the core's code lens pipe the way the code lens side does, registers a data point
 * over JSON-RPC, and expects its Refresh to be called once a code insights changed message goes
 * through the default weak reference messenger. The listener is cancelled and awaited afterwards.
 */
using System.Diagnostics;
using System.IO.Pipes;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.CodeLens.Shared;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Shared.CodeLens;
using StreamJsonRpc;

namespace Datadog.VisualStudio.Core.Tests;

public class CodeLensConnectionHandlerTests
{
    private class DataPoint : IRemoteCodeLens
    {
        public TaskCompletionSource Refreshed { get; } = new();

        /// <summary>
        /// TrySetResult rather than SetResult, so a second refresh does not throw.
        /// </summary>
        public void Refresh() => Refreshed.TrySetResult();
    }

    [Fact]
    public async Task RegisteredDataPointIsRefreshedWhenCodeInsightsChange()
    {
        using var cancellation = new CancellationTokenSource();
        var listening = CodeLensConnectionHandler.StartListeningAsync(cancellation.Token);
        using var pipe = new NamedPipeClientStream(".", PipeName.Get(Process.GetCurrentProcess().Id), PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(5000);
        var dataPoint = new DataPoint();
        using var rpc = JsonRpc.Attach(pipe, dataPoint);
        await rpc.InvokeAsync(nameof(IRemoteVisualStudio.RegisterCodeLensDataPoint), Guid.NewGuid());

        WeakReferenceMessenger.Default.Send(new CodeInsightsChangedMessage());

        // The ten-second bound turns a refresh that never comes into a failure instead of a hang.
        await dataPoint.Refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        cancellation.Cancel();
        await listening;
    }
}
