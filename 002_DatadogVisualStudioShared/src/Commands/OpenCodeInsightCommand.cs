/*
 * Opens a code insight from a URI passed in as the command's input. The URI's query string
 * supplies the insight id and the optional organization id and name, which are written onto the
 * injected view model. The tool window is then shown and the view model initialized. An invalid
 * URI, a missing id or any later exception ends the telemetry action with an error, is logged and
 * is shown to the user in an error dialog.
 */
using System;
using System.Web;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Shared.Views;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.OpenCodeInsightCommand)]
    internal class OpenCodeInsightCommand : BaseDICommand
    {
        /// <summary>
        /// These are the query-parameter keys read from the incoming URI.
        /// </summary>
        private const string IdPropName = "id";
        private const string OrganizationIdPropName = "org-uuid";
        private const string OrganizationNamePropName = "org-name";

        private readonly ILogger logger;
        private readonly IDialogService dialogService;
        private readonly IOpenCodeInsightViewModel viewModel;
        private readonly ITelemetryClient telemetry;

        public OpenCodeInsightCommand(DIToolkitPackage package, ILogger logger, IDialogService dialogService, IOpenCodeInsightViewModel viewModel, ITelemetryClient telemetry)
            : base(package)
        {
            this.logger = logger;
            this.dialogService = dialogService;
            this.viewModel = viewModel;
            this.telemetry = telemetry;
        }

        protected override async System.Threading.Tasks.Task ExecuteAsync(OleMenuCmdEventArgs args)
        {
            var action = telemetry.StartAction("OpenCodeInsight", "Background", TelemetryActionType.User);

            try
            {
                // InValue must be an absolute URI string. A null argument, a null InValue or
                // relative text all fail TryCreate and throw in the else branch.
                if (Uri.TryCreate(args?.InValue?.ToString(), UriKind.Absolute, out var uri))
                {
                    // For example, a query of ?id=42&org-uuid=u1&org-name=team sets the id to 42,
                    // the organization id to u1 and the organization name to team.
                    var queryString = HttpUtility.ParseQueryString(uri.Query);
                    viewModel.CodeInsightId = queryString.Get(IdPropName);

                    if (string.IsNullOrEmpty(viewModel.CodeInsightId))
                    {
                        throw new Exception("Invalid code insight URL.");
                    }

                    // The organization values are optional. Get returns null for an absent key,
                    // and nothing here rejects a null.
                    viewModel.OrganizationId = queryString.Get(OrganizationIdPropName);
                    viewModel.OrganizationName = queryString.Get(OrganizationNamePropName);

                    // The view model is filled in before the window opens, and InitializeAsync
                    // runs only after ShowAsync completes.
                    await CodeInsightToolWindow.ShowAsync();
                    await viewModel.InitializeAsync();
                }
                else
                {
                    throw new Exception("Invalid code insight URL.");
                }

                telemetry.StopAction(action);
            }
            catch (Exception ex)
            {
                telemetry.StopActionWithError(action, "Failed to open code insight.", ex);
                logger.LogError(ex, "Failed to open code insight.");
                dialogService.ShowError($"An error occurred while opening the code insight. See output log for more information.\n\n{ex.Message}");
            }
        }
    }
}
