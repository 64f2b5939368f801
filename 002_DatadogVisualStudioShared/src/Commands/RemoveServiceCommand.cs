/*
 * Removes the service selected in the main view model once the user confirms. The removal goes
 * first to the solution manager. The entry is then dropped from the view model's list, the
 * selection is cleared and a telemetry action is added. The command is enabled only when the user
 * is signed in, a solution is open and the session holds at least one service. Errors are logged,
 * not rethrown.
 */
using System;
using System.Linq;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.RemoveServiceCommand, Inject = true)]
internal class RemoveServiceCommand : BaseDICommand
{
    private readonly ILogger<RemoveServiceCommand> logger;
    private readonly ISessionContext session;
    private readonly IMainViewModel viewModel;
    private readonly IDialogService dialogService;
    private readonly ITelemetryClient telemetry;
    private readonly ISolutionManager solutionManager;

    public RemoveServiceCommand(DIToolkitPackage package, ISessionContext session, IMainViewModel viewModel, ISolutionManager solutionManager, IDialogService dialogService, ILogger<RemoveServiceCommand> logger, ITelemetryClient telemetry)
        : base(package)
    {
        this.logger = logger;
        this.session = session;
        this.viewModel = viewModel;
        this.dialogService = dialogService;
        this.telemetry = telemetry;
        this.solutionManager = solutionManager;
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        // If Services is null, the lifted comparison null > 0 is false, so the command is
        // disabled.
        Command.Enabled = this.session.IsSignedIn && this.session.IsSolutionOpen && this.session.Services?.Count > 0;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        try
        {
            // With no selection, or a selection whose name is null or empty, the command ends
            // without a prompt.
            if (string.IsNullOrEmpty(this.viewModel.SelectedServiceDefinition?.Name))
            {
                return;
            }

            // Any answer other than Yes cancels. For example, a selection named "checkout" asks
            // "Are you sure you want to remove 'checkout'?".
            if (this.dialogService.ShowConfirmation(
                    "Are you sure you want to remove '" + this.viewModel.SelectedServiceDefinition.Name + "'?") != DialogResult.Yes)
            {
                return;
            }

            this.solutionManager.RemoveService(this.viewModel.SelectedServiceDefinition!.Name);

            // The entry is removed from the list only if it is there; the selection is cleared
            // either way.
            if (this.viewModel.ServiceDefinitions.Contains(this.viewModel.SelectedServiceDefinition))
            {
                this.viewModel.ServiceDefinitions.Remove(this.viewModel.SelectedServiceDefinition);
            }

            this.viewModel.SelectedServiceDefinition = null;

            telemetry.AddAction("RemoveService", "Services");
        }
        catch (Exception ex)
        {
            // The selection is cleared only on success, so after a failure the log still carries
            // the service's name.
            logger.LogError(ex, "Failed to remove service '{serviceName}'.", this.viewModel.SelectedServiceDefinition?.Name);
        }
    }
}
