/*
 * Shows the main tool window and moves focus to it, returning the task from ShowAsync.
 */
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Shared.Views;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.MainToolWindowCommand, Inject = true)]
internal class MainToolWindowCommand : BaseDICommand
{
    public MainToolWindowCommand(DIToolkitPackage package)
        : base(package)
    {
    }

    protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        // There is no enable check, so the window opens without a solution or a sign-in.
        return MainToolWindow.ShowAsync(focus: true);
    }
}
