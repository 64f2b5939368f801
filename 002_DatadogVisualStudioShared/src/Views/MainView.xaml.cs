/*
 * Code-behind for the main WPF view. The constructor loads the XAML and then binds the injected
 * view model as DataContext. Hyperlink navigation hands the link's URI to Process.Start. Show and
 * hide events start and stop a telemetry view named "Services".
 */
using System;
using System.Diagnostics;
using System.Windows.Navigation;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views;

/// <summary>
/// Interaction logic for MainView.xaml.
/// </summary>
public sealed partial class MainView : IMainView, IToolWindowPane
{
    private readonly ITelemetryClient telemetry;

    public MainView(IMainViewModel viewModel, ITelemetryClient telemetry)
    {
        this.telemetry = telemetry;
        InitializeComponent();
        // Assigned after InitializeComponent, so elements created from the XAML inherit this view
        // model as their binding source.
        DataContext = viewModel;
    }

    private void RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(e.Uri.ToString());
    }

    public void OnShow()
    {
        telemetry.StartView("Services");
    }

    public void OnHide()
    {
        telemetry.StopView("Services");
    }
}
