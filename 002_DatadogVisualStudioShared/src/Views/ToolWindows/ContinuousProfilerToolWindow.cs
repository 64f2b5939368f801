/*
 * Defines a Visual Studio tool window titled "Continuous Profiler" using the community toolkit.
 * When the window is created, the package's dependency-injection provider supplies the profiler
 * view model and view, and the view model becomes the view's DataContext. The view model's
 * asynchronous initialization is then started on the thread pool without being awaited, so the
 * page is returned at once. The empty GUID-tagged pane class is the pane type the window is hosted
 * in.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Extension.VS2022;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Views.ToolWindows;

internal class ContinuousProfilerToolWindow : BaseToolWindow<ContinuousProfilerToolWindow>
{
    public override string GetTitle(int toolWindowId)
    {
        return "Continuous Profiler";
    }

    public override Type PaneType => typeof(ContinuousProfilerToolWindowPane);

    public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
    {
        var packageServiceProvider =
            await Package.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();

        // GetRequiredService throws if no IContinuousProfilerViewModel is registered, so window
        // creation fails instead of showing an unbound page.
        var viewModel = packageServiceProvider.GetRequiredService<IContinuousProfilerViewModel>();

        var page = packageServiceProvider.GetService<IContinuousProfilerView, FrameworkElement>();
        page.DataContext = viewModel;

        // must run in background to not block ui
        Task.Run(viewModel.InitializeAsync).Forget();
        return page;
    }
}

[Guid("EF600F01-5AF4-4371-AE6E-D0C53FA25014")]
public class ContinuousProfilerToolWindowPane : BaseToolWindowPane
{
}
