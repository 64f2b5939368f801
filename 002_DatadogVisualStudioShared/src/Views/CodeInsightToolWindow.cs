/*
 * Builds a Visual Studio tool window titled "Code Insight" whose content comes from the package's
 * dependency-injection container. When the pane closes, it disposes that content if it is an
 * IOpenCodeInsightView.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Extension.VS2022;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Views;

public class CodeInsightToolWindow : BaseToolWindow<CodeInsightToolWindow>
{
    [Guid("E83D9890-A198-4943-A31B-BDF3DF1F3911")]
    public class CodeInsightToolWindowPane : ToolkitToolWindowPane
    {
        protected override void OnClose()
        {
            try
            {
                // The base close runs before disposal, and only content implementing
                // IOpenCodeInsightView is disposed.
                base.OnClose();
                if (Content is IOpenCodeInsightView openCodeInsightView)
                {
                    openCodeInsightView.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Errors from closing or disposing are logged, not rethrown.
                ex.Log();
            }
        }
    }

    public override string GetTitle(int toolWindowId) => "Code Insight";

    /// <summary>
    /// Points the window at the nested pane so its OnClose disposal runs.
    /// </summary>
    public override Type PaneType => typeof(CodeInsightToolWindowPane);

    public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
    {
        var serviceProvider = await Package.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();
        // The view is resolved as IOpenCodeInsightView and returned as OpenCodeInsightView.
        return serviceProvider.GetService<IOpenCodeInsightView, OpenCodeInsightView>();
    }
}
