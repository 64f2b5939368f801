/*
 * Defines the package's main tool window, titled "Datadog". The toolkit asks it for the title, the
 * pane type and the content. CreateAsync resolves the package's toolkit service provider and
 * builds the content from the IMainView registration as MainView. The nested pane carries the
 * window's GUID and inherits BaseToolWindowPane's forwarding of show and hide to that content.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Shared.Views.ToolWindows;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Views;

/// <summary>
/// The main tool window; it hosts MainView, the services linked to the solution.
/// </summary>
public class MainToolWindow : BaseToolWindow<MainToolWindow>
{
    public override string GetTitle(int toolWindowId) => "Datadog";

    public override Type PaneType => typeof(MainToolWindowPane);

    public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
    {
        var serviceProvider = await Package.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();
        return serviceProvider.GetService<IMainView, MainView>();
    }

    /// <summary>
    /// Visual Studio tells tool window panes apart by this GUID, so changing it makes a different
    /// window.
    /// </summary>
    [Guid("3C8C7F34-59B2-4A8E-9D1E-6A0B7E2C41D5")]
    public class MainToolWindowPane : BaseToolWindowPane
    {
    }
}
