/*
 * Handles the steps meant to happen once per installation. First, whenever the usage-statistics
 * setting has never been answered, it shows the consent bar; this happens regardless of the
 * first-time flag. Then, only while FirstTimeInstallation is true, it switches to the main thread,
 * shows the toolbar, clears the flag and saves settings. These last steps run inside a telemetry
 * action, and their failures are logged rather than thrown.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.FirstTimeInstallationCommand)]
    internal class FirstTimeInstallationCommand : BaseDICommand
    {
        private readonly ILogger logger;
        private readonly IUserSettings userSettings;
        private readonly IVisualStudioService visualStudio;
        /// <summary>
        /// This is a factory rather than an instance, so an action bar is only obtained when the
        /// consent question is still unanswered.
        /// </summary>
        private readonly Func<ITelemetryActionBar> telemetryActionBar;
        private readonly ITelemetryClient telemetry;

        public FirstTimeInstallationCommand(DIToolkitPackage package, ILogger logger, IUserSettings userSettings, IVisualStudioService visualStudio, Func<ITelemetryActionBar> telemetryActionBar, ITelemetryClient telemetry)
            : base(package)
        {
            this.logger = logger;
            this.userSettings = userSettings;
            this.visualStudio = visualStudio;
            this.telemetryActionBar = telemetryActionBar;
            this.telemetry = telemetry;
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            // Null means the user has not chosen yet, while true or false skips the bar.
            // ResetSettingsCommand sets this value back to null.
            if (!userSettings.SendUsageStatistics.HasValue)
            {
                var actionBar = telemetryActionBar();
                await actionBar.ShowAsync();
            }

            if (!userSettings.FirstTimeInstallation)
            {
                return;
            }

            var action = telemetry.StartAction("FirstTimeInstallation", "Background");
            try
            {
                // Visual Studio shell UI calls must run on the main thread, so this switch comes
                // before ShowToolBar.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                visualStudio.ShowToolBar();
                // The flag is cleared only after the toolbar was shown. If ShowToolBar throws, the
                // flag stays true and these steps repeat on the next execution.
                userSettings.FirstTimeInstallation = false;
                await userSettings.SaveAsync();

                telemetry.StopAction(action);
            }
            catch (Exception ex)
            {
                telemetry.StopActionWithError(action, "Failed to handle first-time installation.", ex);
                logger.LogError(ex, "Failed to handle first-time installation.");
            }
        }
    }
}
