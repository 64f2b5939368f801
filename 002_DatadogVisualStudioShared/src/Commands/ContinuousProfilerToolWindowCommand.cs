/*
 * Shows the continuous profiler tool window when its command runs, and returns the toolkit's
 * ShowAsync task so the host can await it.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Shared.Views.ToolWindows;
using Microsoft.VisualStudio.Shell;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.ContinuousProfilerToolWindowCommand)]
    internal class ContinuousProfilerToolWindowCommand : BaseDICommand
    {
        public ContinuousProfilerToolWindowCommand(DIToolkitPackage package)
            : base(package)
        {
        }

        protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            // There is no try/catch here, so any exception from ShowAsync flows out through the
            // returned task.
            return ContinuousProfilerToolWindow.ShowAsync();
        }
    }
}
