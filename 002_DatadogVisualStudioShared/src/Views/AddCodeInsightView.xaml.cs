using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio.PlatformUI;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class AddCodeInsightView : DialogWindow, IAddCodeInsightView
{
    public AddCodeInsightView(IAddCodeInsightViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    /// <summary>
    /// OK adds the insight and then closes the dialog, which a command binding alone would leave
    /// open.
    /// </summary>
    private void OnOk(object sender, RoutedEventArgs e)
    {
        if (this.DataContext is AddCodeInsightViewModel viewModel)
        {
            // Enter presses OK while a text box still holds its edit, which reaches the view model
            // only on lost focus.
            (Keyboard.FocusedElement as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            viewModel.AddCommand.Execute(null);
            this.DialogResult = true;
        }
    }

    /// <summary>
    /// These explicit members forward to the WPF window, so callers can drive the dialog through
    /// the interfaces alone.
    /// </summary>
    bool? IAddCodeInsightView.ShowModal()
    {
        return this.ShowModal();
    }

    object IView.DataContext
    {
        get => this.DataContext;

        set => this.DataContext = value;
    }
}
