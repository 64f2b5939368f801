/*
 * Code-behind for the settings view: it sets the injected view model as DataContext, opens
 * hyperlinks and takes focus on mouse-down.
 */
using System;
using System.Windows.Input;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class UserSettingsView : UserControl
{
    public UserSettingsView(UserSettingsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            string url = e?.Uri?.ToString();

            if (!string.IsNullOrEmpty(url))
            {
                // An empty or missing Uri is skipped, and any exception from starting the process
                // is swallowed, so a failed launch leaves the page as it was.
                System.Diagnostics.Process.Start(url);
            }
        }
        catch
        {
        }
    }

    private void FocusableUserControlMouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Clicking the control gives it keyboard focus, taking it from whichever element had
            // it; any failure is ignored.
            FocusableUserControl.Focus();
        }
        catch
        {
        }
    }
}
