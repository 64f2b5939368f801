// Stand-in for the Community.VisualStudio.Toolkit output window types: panes of Visual Studio's output window,
// through the SDK's IVsOutputWindow.
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Community.VisualStudio.Toolkit;

public sealed class WindowService
{
    /// <summary>The output pane with this GUID; null when there is none.</summary>
    public async Task<OutputWindowPane> GetOutputWindowPaneAsync(Guid guid)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var outputWindow = await VS.GetServiceAsync<SVsOutputWindow, IVsOutputWindow>();
        return ErrorHandler.Succeeded(outputWindow.GetPane(ref guid, out var pane)) && pane is not null ? new OutputWindowPane(pane) : null;
    }

    /// <summary>Adds a pane with this title (and a new GUID) to the output window.</summary>
    public async Task<OutputWindowPane> CreateOutputWindowPaneAsync(string name, bool visible = true)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var outputWindow = await VS.GetServiceAsync<SVsOutputWindow, IVsOutputWindow>();
        var guid = Guid.NewGuid();
        ErrorHandler.ThrowOnFailure(outputWindow.CreatePane(ref guid, name, visible ? 1 : 0, 0));
        ErrorHandler.ThrowOnFailure(outputWindow.GetPane(ref guid, out var pane));
        return new OutputWindowPane(pane);
    }
}

public sealed class OutputWindowPane
{
    private readonly IVsOutputWindowPane pane;

    internal OutputWindowPane(IVsOutputWindowPane pane) => this.pane = pane;

    public async Task WriteLineAsync(string value)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        ErrorHandler.ThrowOnFailure(pane.OutputStringThreadSafe(value + Environment.NewLine));
    }
}
