/*
 * Modal dialog for picking a service from a filterable list bound to the view model. A collection
 * view source keeps the services whose schema name contains the filter box's text. Double-clicking
 * runs the view model's add command with the name of the selected service.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio.PlatformUI;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class LinkedServicesView : DialogWindow, ILinkedServicesView
{
    public LinkedServicesView(LinkedServicesViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    /// <summary>
    /// String.Contains is case-sensitive, and any string contains the empty string. An empty box
    /// therefore keeps every service that has a name, while services without a schema name are
    /// always hidden.
    /// </summary>
    private void CollectionViewSourceFilter(object sender, FilterEventArgs e)
    {
        if (e.Item is ServiceDefinition serviceDefinition)
        {
            e.Accepted = serviceDefinition.Attributes?.Schema?.Name?.Contains(FilterTextBox.Text) ?? false;
        }
    }

    /// <summary>
    /// The filter reads the box's text, so the list is filtered again as it changes.
    /// </summary>
    private void FilterTextChanged(object sender, TextChangedEventArgs e)
    {
        ((CollectionViewSource)Resources["src"]).View.Refresh();
    }

    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click adds the selected service, only when the add command can execute.
        if (this.DataContext is LinkedServicesViewModel viewModel)
        {
            // The name is null when nothing is selected; CanExecute receives it and decides.
            var name = viewModel.SelectedServiceDefinition?.Attributes?.Schema?.Name;
            if (viewModel.AddServiceCommand.CanExecute(name))
            {
                viewModel.AddServiceCommand.Execute(name);
            }
        }
    }

    bool? ILinkedServicesView.ShowModal()
    {
        return ShowModal();
    }

    void ILinkedServicesView.Close()
    {
        Close();
    }

    object IView.DataContext
    {
        get => this.DataContext;

        set => this.DataContext = value;
    }
}
