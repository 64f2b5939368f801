/*
 * Shows the code insights tool window and moves focus to it, returning the task from ShowAsync.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Datadog.VisualStudio.Shared.Views;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.CodeInsightsToolWindowCommand, Inject = true)]
internal class InsightsToolWindowCommand : BaseDICommand
{
    public InsightsToolWindowCommand(DIToolkitPackage package)
        : base(package)
    {
    }

    protected override Task ExecuteAsync(Microsoft.VisualStudio.Shell.OleMenuCmdEventArgs e)
    {
        // There is no enable check, so the window opens without a solution or a sign-in.
        return CodeInsightsToolWindow.ShowAsync(focus: true);
    }
}
