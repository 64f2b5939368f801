/*
 * Opens the add-code-insight dialog when its menu command runs. An IViewFactory supplied through
 * dependency injection creates an IAddCodeInsightView on each execution, and the view is shown
 * modally.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio.Shell;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.AddCodeInsightCommand)]
    internal class AddCodeInsightCommand : BaseDICommand
    {
        private readonly IViewFactory viewFactory;

        public AddCodeInsightCommand(DIToolkitPackage package, IViewFactory viewFactory)
            : base(package)
        {
            this.viewFactory = viewFactory;
        }

        protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            var view = viewFactory.Create<IAddCodeInsightView>();
            // Nothing here awaits the view, so the returned task is already complete once
            // ShowModal returns.
            view.ShowModal();

            return Task.CompletedTask;
        }
    }
}
