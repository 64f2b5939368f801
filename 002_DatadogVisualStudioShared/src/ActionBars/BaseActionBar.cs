/*
 * Shows a Visual Studio info bar built by a subclass and tracks it until its WPF element unloads.
 * ShowAsync asks CreateAsync for the bar, hooks HandleActionItem to its clicks, switches to the
 * main thread to display it, then hooks the element's Unloaded event. OnUnloaded undoes both
 * hooks, clears the shared infoBar and control fields and calls OnClose. Close only requests
 * closing through the dispatcher, and the field cleanup is left to OnUnloaded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Community.VisualStudio.Toolkit;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace Datadog.VisualStudio.Shared.ActionBars;

internal abstract class BaseActionBar
{
    /// <summary>
    /// Null before ShowAsync and again after the element unloads; IsVisible and Close both test it.
    /// </summary>
    protected InfoBar infoBar;
    private Control control;
    private readonly ILogger logger;
    private readonly IDispatcher dispatcher;

    protected BaseActionBar(ILogger logger, IDispatcher dispatcher)
    {
        this.logger = logger;
        this.dispatcher = dispatcher;
    }

    public bool IsVisible => infoBar?.IsVisible ?? false;

    /// <summary>
    /// Hook for subclasses, called by OnUnloaded after the handlers are detached and the fields are
    /// cleared.
    /// </summary>
    protected virtual void OnClose()
    {
    }

    protected abstract Task<InfoBar> CreateAsync();

    public async Task ShowAsync()
    {
        try
        {
            // A null result skips display. Exceptions from CreateAsync, including ones a subclass
            // throws on purpose, are logged below and not rethrown.
            infoBar = await CreateAsync();
            if (infoBar is not null)
            {
                // Subscribed before the bar is shown so that no click arrives without a handler.
                infoBar.ActionItemClicked += HandleActionItem;

                // this must be called on the main thread
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                await infoBar.TryShowInfoBarUIAsync();

                // Without the element no Unloaded hook is set, and the failure is only logged.
                infoBar.TryGetWpfElement(out control);
                if (control is null)
                {
                    logger.LogError("Failed to get WPF element from InfoBar.");
                }
                else
                {
                    control.Unloaded += OnUnloaded;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to show action bar.");
        }
    }

    protected abstract void HandleActionItem(object sender, InfoBarActionItemEventArgs e);

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (control is not null)
            {
                // Detaching both handlers and nulling the fields means a later ShowAsync on this
                // object subscribes to a fresh bar without doubled handlers.
                control.Unloaded -= OnUnloaded;
                control = null;
            }

            if (infoBar is not null)
            {
                infoBar.ActionItemClicked -= HandleActionItem;
                infoBar = null;
            }

            OnClose();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to handle actionbar unloaded event.");
        }
    }

    public void Close()
    {
        if (infoBar is null)
        {
            return;
        }

        try
        {
            // The close runs inside dispatcher.Invoke, and any exception it surfaces is logged
            // rather than thrown.
            dispatcher.Invoke(() => infoBar.Close());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to close action bar.");
        }
    }
}
