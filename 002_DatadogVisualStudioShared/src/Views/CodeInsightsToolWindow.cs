/*
 * Hosts the code insights view in a Visual Studio tool window and opens that window when a code
 * insight is selected elsewhere. The constructor registers for SelectCodeInsightMessage, and each
 * message stores its insight in lastSelectedCodeInsight and then shows the window. When the window
 * content is built, CreateAsync resolves the view from the package's service provider. If an
 * insight was stored, it marks that insight selected and hands it to the view model. The nested
 * pane class supplies the icon and the toolbar.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Resources;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Extension.VS2022;
using Datadog.VisualStudio.Shared.Views.ToolWindows;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Views
{
    public class CodeInsightsToolWindow : BaseToolWindow<CodeInsightsToolWindow>
    {
        /// <summary>
        /// Set by Receive and read by CreateAsync; it stays null until the first selection message
        /// arrives.
        /// </summary>
        private CodeInsight lastSelectedCodeInsight;

        public CodeInsightsToolWindow() => WireEvents();

        public override Type PaneType => typeof(CodeInsightsToolWindowPane);

        public override string GetTitle(int toolWindowId) => Strings.InsightsToolWindowTitle;

        private void WireEvents()
        {
            // The weak-reference messenger holds this window weakly, so registering does not by
            // itself keep the window alive.
            WeakReferenceMessenger.Default.Register<SelectCodeInsightMessage>(this, Receive);
        }

        private void Receive(object recipient, SelectCodeInsightMessage message)
        {
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            lastSelectedCodeInsight = message.CodeInsight;

            // Uses tool window id 0 with create set, so the window is built if it does not exist
            // yet; the returned task is not awaited.
            ShowAsync(0, true).Forget();
        }

        public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
        {
            var instance = (await Package.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>())
                .GetService<ICodeInsightsView, FrameworkElement>();

            if (lastSelectedCodeInsight != null)
            {
                if (instance.DataContext is CodeInsightsViewModel viewModel)
                {
                    lastSelectedCodeInsight.IsSelected = true;
                    viewModel.SelectedCodeInsight = lastSelectedCodeInsight;
                }
            }

            return instance;
        }

        [Guid("F4BCB737-4B00-41BA-B075-D1A3E5EEBC62")]
        public class CodeInsightsToolWindowPane : BaseToolWindowPane
        {
            public CodeInsightsToolWindowPane()
            {
                BitmapImageMoniker = KnownMonikers.ToolWindow;
                ToolBar = new CommandID(
                    PackageGuids.DatadogPackage,
                    PackageIds.InsightsToolbar);
            }
        }
    }
}
