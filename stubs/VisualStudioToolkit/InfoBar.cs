// Stand-in for the Community.VisualStudio.Toolkit info bar types: an info bar in Visual Studio's main window, built
// from the SDK's InfoBarModel by the SDK's info bar UI factory.
using System.Windows.Controls;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Community.VisualStudio.Toolkit;

public sealed class InfoBarFactory
{
    /// <summary>An info bar for the main window, not yet shown; null when the main window has no info bar host.</summary>
    public async Task<InfoBar> CreateAsync(InfoBarModel model)
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var shell = await VS.GetServiceAsync<SVsShell, IVsShell>();
        shell.GetProperty((int)__VSSPROPID7.VSSPROPID_MainWindowInfoBarHost, out var host);
        return host is IVsInfoBarHost infoBarHost ? new InfoBar(infoBarHost, model) : null;
    }
}

public sealed class InfoBar : IVsInfoBarUIEvents
{
    private readonly IVsInfoBarHost host;
    private readonly InfoBarModel model;
    private IVsInfoBarUIElement element;
    private uint cookie;

    internal InfoBar(IVsInfoBarHost host, InfoBarModel model)
    {
        this.host = host;
        this.model = model;
    }

    /// <summary>True from the moment the bar is shown until it closes.</summary>
    public bool IsVisible { get; private set; }

    public event EventHandler<InfoBarActionItemEventArgs> ActionItemClicked;

    public async Task<bool> TryShowInfoBarUIAsync()
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var factory = await VS.GetServiceAsync<SVsInfoBarUIFactory, IVsInfoBarUIFactory>();
        element = factory?.CreateInfoBar(model);
        if (element is null)
        {
            return false;
        }

        element.Advise(this, out cookie);
        host.AddInfoBar(element);
        IsVisible = true;
        return true;
    }

    /// <summary>The WPF control that shows the bar, once it is shown.</summary>
    public bool TryGetWpfElement(out Control control)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        control = null;
        if (element is not null
            && ErrorHandler.Succeeded(element.GetUIObject(out var uiObject))
            && uiObject is IVsUIWpfElement wpfElement
            && ErrorHandler.Succeeded(wpfElement.GetFrameworkElement(out var frameworkElement)))
        {
            control = frameworkElement as Control;
        }

        return control is not null;
    }

    public void Close()
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        element?.Close();
    }

    void IVsInfoBarUIEvents.OnClosed(IVsInfoBarUIElement infoBarUIElement)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        IsVisible = false;
        infoBarUIElement.Unadvise(cookie);
    }

    void IVsInfoBarUIEvents.OnActionItemClicked(IVsInfoBarUIElement infoBarUIElement, IVsInfoBarActionItem actionItem)
    {
        ActionItemClicked?.Invoke(this, new InfoBarActionItemEventArgs(infoBarUIElement, model, actionItem));
    }
}
