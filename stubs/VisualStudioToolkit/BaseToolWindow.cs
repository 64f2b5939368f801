// Stand-in for the Community.VisualStudio.Toolkit tool window types: a tool window class names its pane type,
// title and content; ToolkitPackage creates the pane and this class shows it over the Visual Studio SDK.
using System.Windows;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Community.VisualStudio.Toolkit;

internal interface IToolWindowProvider
{
    Type PaneType { get; }

    string GetTitle(int toolWindowId);

    Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken);

    void SetPane(ToolWindowPane pane, int toolWindowId);
}

/// <summary>One tool window of a package. <see cref="Initialize"/> creates its single instance at package load.</summary>
public abstract class BaseToolWindow<T> : IToolWindowProvider
    where T : BaseToolWindow<T>, new()
{
    private static T instance;

    protected ToolkitPackage Package { get; private set; }

    public abstract Type PaneType { get; }

    public abstract string GetTitle(int toolWindowId);

    public abstract Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken);

    /// <summary>Called once the pane for <paramref name="toolWindowId"/> exists and holds its content.</summary>
    public virtual void SetPane(ToolWindowPane pane, int toolWindowId)
    {
    }

    public static void Initialize(ToolkitPackage package)
    {
        BaseToolWindow<T> window = new T();
        window.Package = package;
        package.AddToolWindow(window);
        instance = (T)window;
    }

    /// <summary>
    /// Finds the pane with this id, creating it when <paramref name="create"/> is set, and shows it; with
    /// <paramref name="focus"/> it also becomes the active window. Gives null when there is no such pane.
    /// </summary>
    public static async Task<ToolWindowPane> ShowAsync(int id = 0, bool create = true, bool focus = false)
    {
        var window = instance ?? throw new InvalidOperationException($"{typeof(T).Name} is not initialized.");
        var package = window.Package;
        await package.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

        var pane = await package.FindToolWindowAsync(window.PaneType, id, create, package.DisposalToken);
        if (pane?.Frame is IVsWindowFrame frame)
        {
            ErrorHandler.ThrowOnFailure(focus ? frame.Show() : frame.ShowNoActivate());
        }

        return pane;
    }
}

/// <summary>The pane base for tool windows whose pane adds behaviour of its own (for example on close).</summary>
public class ToolkitToolWindowPane : ToolWindowPane
{
}
