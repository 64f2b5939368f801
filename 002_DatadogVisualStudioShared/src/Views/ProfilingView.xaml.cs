/*
 * Code-behind for a WPF profiling view. It reports the view's shown and hidden states to telemetry
 * under the name "Profiling", and disposes a disposable data context once it is detached. It also
 * handles UI events: hyperlinks are opened through Process.Start, double-clicking runs the view
 * model's go-to-source commands, double-clicking a frame row toggles its expansion, and
 * bring-into-view requests are swallowed. Every handler logs exceptions instead of letting them
 * propagate.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class ProfilingView : IProfilingView
{
    private readonly ILogger logger;
    private readonly ITelemetryClient telemetryClient;

    public ProfilingView(ILogger logger, ITelemetryClient telemetryClient)
    {
        this.logger = logger;
        this.telemetryClient = telemetryClient;
        InitializeComponent();
    }

    object IView.DataContext
    {
        get => DataContext;
        set => DataContext = value;
    }

    public void Dispose()
    {
        // The data context is detached first, so bindings stop reading from an object that is
        // being disposed. A throwing Dispose is logged, so the view's own Dispose never throws.
        if (DataContext is IDisposable disposableDataContext)
        {
            DataContext = null; // Break any bindings
            try
            {
                disposableDataContext.Dispose();
            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
        }
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            Process.Start(e.Uri.ToString());
        }
        catch (Exception error)
        {
            logger.Log(error);
        }
    }

    /// <summary>
    /// This is async void, so an unhandled exception would reach the dispatcher; the try/catch logs
    /// it instead.
    /// </summary>
    private async void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (DataContext is ProfilingViewModel viewModel)
            {
                var selectedMethod = viewModel.SelectedTopFunction?.Frames?.FirstOrDefault();

                // Awaited before the CanExecute check, so that check sees its effect.
                // selectedMethod is null when no function is selected or it has no frames.
                await viewModel.EnsureCanGoToSourceCommand.ExecuteAsync(selectedMethod);
                if (viewModel.GoToSourceCommand.CanExecute(selectedMethod))
                {
                    viewModel.GoToSourceCommand.Execute(selectedMethod);
                }
            }
        }
        catch (Exception error)
        {
            logger.Log(error);
        }
    }

    /// <summary>
    /// Marking the request handled keeps the surrounding ScrollViewer from scrolling to the element
    /// that raised it.
    /// </summary>
    private void IgnoreRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
        e.Handled = true;
    }

    private void OnDataGridRowPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // If the sender is not a DataGridRow, the cast yields null and reading Item throws;
            // that exception is caught and logged.
            if ((sender as System.Windows.Controls.DataGridRow).Item is Core.Models.Frame frame)
            {
                if (frame.IsExpanded)
                {
                    frame.Collapse(true, false);
                }
                else
                {
                    frame.Expand();
                }
            }
        }
        catch (Exception error)
        {
            logger.Log(error);
        }
    }

    public void OnShow()
    {
        telemetryClient.StartView("Profiling");
    }

    public void OnHide()
    {
        // This must use the same view name as StartView so the two calls pair up.
        telemetryClient.StopView("Profiling");
    }
}
