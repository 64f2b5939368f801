/*
 * Opens the linked-services dialog as a modal window, and keeps the command disabled unless a
 * solution is open and the user is signed in. Execute wires the view model to the view before
 * showing it. The time the dialog stays open is recorded as a telemetry view.
 */
using System;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.AddServiceCommand, Inject = true)]
internal class AddServiceCommand : BaseDICommand
{
    private const string ViewName = "Add Service";
    private readonly ISessionContext session;
    private readonly ITelemetryClient telemetry;
    private readonly IViewFactory viewFactory;

    public AddServiceCommand(DIToolkitPackage package, ISessionContext session, IViewFactory viewFactory, ITelemetryClient telemetry)
        : base(package)
    {
        this.session = session;
        this.telemetry = telemetry;
        this.viewFactory = viewFactory;
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        // The shell asks for this state before showing the command, so the check runs again each
        // time.
        Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        ILinkedServicesView view = this.viewFactory.Create<ILinkedServicesView>();

        // Only a LinkedServicesViewModel gets the close callback and a load. Any other data
        // context is shown as it is.
        if (view.DataContext is LinkedServicesViewModel viewModel)
        {
            viewModel.CloseView = view.Close;
            // Loading is not awaited, so ShowModal below is reached before it finishes.
            viewModel.LoadAsync().Forget();
        }

        // ShowModal blocks until the dialog closes, so StopView covers the whole time the dialog
        // is open.
        telemetry.StartView(ViewName);
        view.ShowModal();
        telemetry.StopView(ViewName);
    }
}
