/*
 * Empties the shared error-list data source when the suppress-active-issues command runs, and
 * times the operation as a user telemetry action. If Clear throws, the failure is recorded on the
 * telemetry action and logged. It is not passed back to the command host.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Shared.ErrorsList;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using System;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.SuppressActiveIssuesCommand)]
    internal class ClearErrorListCommand : BaseDICommand
    {
        private readonly ILogger logger;
        private readonly ITelemetryClient telemetry;

        public ClearErrorListCommand(DIToolkitPackage package, ILogger logger, ITelemetryClient telemetry)
            : base(package)
        {
            this.logger = logger;
            this.telemetry = telemetry;
        }

        protected override void Execute(object sender, EventArgs e)
        {
            var action = telemetry.StartAction("ClearErrorList", "Background", TelemetryActionType.User);

            try
            {
                // TableDataSource.Instance is the same singleton that ScanSolutionCommand fills,
                // so this call removes the scan results added there.
                TableDataSource.Instance.Clear();

                telemetry.StopAction(action);
            }
            catch (Exception ex)
            {
                telemetry.StopActionWithError(action, "Failed to clear error list.", ex);
                logger.LogError(ex, "Failed to clear error list.");
            }
        }
    }
}
