/*
 * Opens a file named by the command's input string. The input is turned into an OpenFileRequest
 * and handed to the open-file manager, and the attempt is wrapped in a telemetry action. A
 * CancelledException counts as a normal end. Any other exception is recorded as an error, logged
 * and shown to the user in a dialog. Both failure paths clear the status bar.
 */
using System;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Community.VisualStudio.Toolkit.Command(PackageGuids.CommandOpenFile, PackageIds.OpenFileCommand, Inject = true)]
internal class OpenFileCommand : BaseDICommand
{
    private readonly ILogger<OpenFileCommand> logger;
    private readonly IDialogService dialogService;
    private readonly IVisualStudioService visualStudio;
    private readonly IOpenFileManager openFileManager;
    private readonly ITelemetryClient telemetry;

    public OpenFileCommand(
        DIToolkitPackage package,
        ILogger<OpenFileCommand> logger,
        IDialogService dialogService,
        IOpenFileManager openFileManager,
        ITelemetryClient telemetry,
        IVisualStudioService visualStudio)
        : base(package)
    {
        this.logger = logger;
        this.dialogService = dialogService;
        this.visualStudio = visualStudio;
        this.openFileManager = openFileManager;
        this.telemetry = telemetry;
    }

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs args)
    {
        var action = telemetry.StartAction("OpenFile", "Background");

        try
        {
            logger.LogInformation("Opening file...");
            // If args or its InValue is null, the null-conditional chain passes null to Create
            // instead of throwing here.
            OpenFileRequest request = OpenFileRequest.Create(args?.InValue?.ToString());
            await openFileManager.OpenFileAsync(request);

            telemetry.StopAction(action);
        }
        catch (CancelledException)
        {
            logger.LogInformation("Open file request canceled.");
            telemetry.StopAction(action);
            // An empty message clears the status bar text.
            await visualStudio.ShowStatusBarMessageAsync(string.Empty);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to open file.", ex);
            logger.LogError(ex, "Failed to open file.");
            await visualStudio.ShowStatusBarMessageAsync(string.Empty);
            // The exception message follows a blank line, after the pointer to the output log.
            dialogService.ShowError($"An error occurred while opening file. See output log for more details.\n\n{ex.Message}");
        }
    }
}
