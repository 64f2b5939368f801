// Stand-in for the Community.VisualStudio.Toolkit package base: an AsyncPackage that creates the panes of the tool
// windows registered with BaseToolWindow<T>.Initialize through Visual Studio's asynchronous tool window factory.
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Community.VisualStudio.Toolkit;

/// <summary>
/// Keeps the tool window providers registered through AddToolWindow and acts as the async tool
/// window factory for their pane types; each provider's content is created on the main thread,
/// passed as context to InstantiateToolWindow, and the resulting pane is handed back to its
/// provider.
/// </summary>
public abstract class ToolkitPackage : AsyncPackage
{
    private readonly List<IToolWindowProvider> toolWindows = new();

    internal void AddToolWindow(IToolWindowProvider toolWindow) => toolWindows.Add(toolWindow);

    private IToolWindowProvider FindToolWindow(Type paneType) => toolWindows.FirstOrDefault(window => window.PaneType == paneType);

    public override IVsAsyncToolWindowFactory GetAsyncToolWindowFactory(Guid toolWindowType)
    {
        return toolWindows.Any(window => window.PaneType.GUID == toolWindowType) ? this : base.GetAsyncToolWindowFactory(toolWindowType);
    }

    protected override string GetToolWindowTitle(Type toolWindowType, int id)
    {
        return FindToolWindow(toolWindowType)?.GetTitle(id) ?? base.GetToolWindowTitle(toolWindowType, id);
    }

    /// <summary>Creates the window's content; it reaches <see cref="InstantiateToolWindow(Type, object)"/> as the context.</summary>
    protected override async Task<object> InitializeToolWindowAsync(Type toolWindowType, int id, CancellationToken cancellationToken)
    {
        var window = FindToolWindow(toolWindowType);
        if (window is null)
        {
            return await base.InitializeToolWindowAsync(toolWindowType, id, cancellationToken);
        }

        await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        return new ToolWindowContent(window, id, await window.CreateAsync(id, cancellationToken));
    }

    protected override WindowPane InstantiateToolWindow(Type toolWindowType, object context)
    {
        if (context is not ToolWindowContent content)
        {
            return base.InstantiateToolWindow(toolWindowType, context);
        }

        var pane = (ToolWindowPane)base.InstantiateToolWindow(toolWindowType);
        pane.Caption = content.Window.GetTitle(content.Id);
        pane.Content = content.Element;
        content.Window.SetPane(pane, content.Id);
        return pane;
    }

    private sealed class ToolWindowContent
    {
        public ToolWindowContent(IToolWindowProvider window, int id, FrameworkElement element)
        {
            Window = window;
            Id = id;
            Element = element;
        }

        public IToolWindowProvider Window { get; }

        public int Id { get; }

        public FrameworkElement Element { get; }
    }
}
