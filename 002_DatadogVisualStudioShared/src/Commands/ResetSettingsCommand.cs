/*
 * Returns the stored user settings to a first-run state and saves them. Setting
 * FirstTimeInstallation back to true and SendUsageStatistics to null makes
 * FirstTimeInstallationCommand show the consent bar and the toolbar again on its next run.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.VisualStudio.Shell;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.ResetSettingsCommand)]
    internal class ResetSettingsCommand : BaseDICommand
    {
        private readonly IUserSettings userSettings;

        public ResetSettingsCommand(DIToolkitPackage package, IUserSettings userSettings)
            : base(package)
        {
            this.userSettings = userSettings;
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            userSettings.FirstTimeInstallation = true;
            userSettings.InstallationId = null;
            userSettings.SendUsageStatistics = null;
            userSettings.StaticAnalyzerPath = null;
            userSettings.StaticAnalyzerPort = null;
            userSettings.AccountId = null;
            // Accounts is already null after an earlier reset.
            userSettings.Accounts?.Clear();
            // After Clear, any other holder of the same list instance also sees it empty. The
            // setting itself is then set to null.
            userSettings.Accounts = null;

            await userSettings.SaveAsync();
        }
    }
}
