using System;
using System.Threading.Tasks;
using System.Windows;
using Datadog.VisualStudio.Core.Services;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Services;

/// <summary>
/// Runs work on Visual Studio's main thread through its joinable task factory.
/// </summary>
internal class MainThreadDispatcher : IDispatcher
{
    public bool CheckAccess() => ThreadHelper.CheckAccess();

    public void Invoke(Action action)
    {
        ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            action();
        });
    }

    /// <summary>
    /// Queues the action for the main thread and returns at once; a failure goes to the activity log.
    /// </summary>
    public void FireAndForget(Action action)
    {
        ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            action();
        }).Task.FireAndForget();
    }

    public async Task SwitchToMainThreadAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
    }

    public IDisposable DisableProcessing() => Application.Current.Dispatcher.DisableProcessing();
}
