/*
 * Acts as a Visual Studio options page that hosts UserSettingsView, resolved from the package's
 * dependency injection container. It loads the view model's settings when the page is activated
 * and saves them when the user applies the page. The view model is reached through the view's
 * DataContext.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Extension.VS2022;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Views;

[ComVisible(true)]
[Guid("4D5E5ADD-3CCA-42E6-BD49-53C1EADCFE58")]
internal class UserSettingsPage : UIElementDialogPage
{
    /// <summary>
    /// Lazy defers fetching the toolkit service provider until Child is first read, not when the
    /// page is constructed.
    /// </summary>
    private readonly Lazy<IServiceProvider> serviceProvider =
        new Lazy<IServiceProvider>(VS.GetRequiredService<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>);

    /// <summary>
    /// Child is resolved from the container on every read, so whether the same view comes back each
    /// time depends on how UserSettingsView is registered.
    /// </summary>
    protected override UIElement Child => serviceProvider.Value.GetRequiredService<UserSettingsView>();

    protected override void OnActivate(CancelEventArgs e)
    {
        base.OnActivate(e);

        if (Child is UserSettingsView control && control.DataContext is UserSettingsViewModel viewModel)
        {
            viewModel.Load();
        }
    }

    protected override void OnApply(PageApplyEventArgs e)
    {
        base.OnApply(e);

        if (e.ApplyBehavior == ApplyKind.Apply)
        {
            if (Child is UserSettingsView control && control.DataContext is UserSettingsViewModel viewModel)
            {
                // Settings are saved only for ApplyKind.Apply. JoinableTaskFactory.Run blocks
                // until SaveAsync completes without deadlocking the UI thread.
                ThreadHelper.JoinableTaskFactory.Run(viewModel.SaveAsync);
            }
        }
    }
}
