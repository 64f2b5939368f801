/*
 * Shows code insights as a grouped, sorted and filtered tree, with a detail panel for the selected
 * insight placed beside or below the tree depending on the control's width. GroupBy rebuilds the
 * CollectionViewSource's sort and group descriptions, re-attaches the view model's filter and
 * rebinds the tree, which also re-initializes the view model's insight collection. A tree
 * selection goes to the view model through a command, and the view model's SelectedCodeInsight
 * change then sizes the detail panel, restoring any size saved from a splitter drag. A
 * RefreshCodeInsightsViewMessage re-runs filtering and sorting on the current items.
 */
using System;
using System.Windows.Documents;
using System.Windows.Input;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Views;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Util;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Shared.Views.Converters;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class CodeInsightsView : UserControl, ICodeInsightsView
{
    private const int SplitterWidth = 4;
    private const int SplitterHeight = 4;
    private const int ResponsiveDesignBreakpoint = 1000;
    /// <summary>
    /// The tree binds to this source's Groups path, so what it shows comes from the group
    /// descriptions set in GroupBy; Source stays unset until the first GroupBy call.
    /// </summary>
    private readonly CollectionViewSource _collectionViewSource = new CollectionViewSource();
    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly ISessionContext session;
    private readonly ITelemetryClient telemetry;
    private readonly ICodeInsightsViewModel viewModel;
    /// <summary>
    /// Both stay null until the first splitter drag; while null, a selected insight gets a one-star
    /// share of the grid.
    /// </summary>
    private GridLength? insightPanelRowHeight;
    private GridLength? insightPanelColumnWidth;

    private const string ViewName = "Code Insights";

    public CodeInsightsView(
        ICodeInsightsViewModel viewModel,
        ILogger logger,
        ISessionContext session,
        INavigator navigator,
        ITelemetryClient telemetry)
    {
        this.logger = logger;
        this.session = session;
        this.navigator = navigator;
        this.viewModel = viewModel;
        this.telemetry = telemetry;
        // InitializeComponent has to run before RegisterEvents, because treeView is created by the
        // XAML and would still be null for the subscription made there.
        InitializeComponent();
        RegisterEvents();
        DataContext = viewModel;
    }

    private void RegisterEvents()
    {
        SizeChanged += OnSizeChanged;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        treeView.PreviewMouseRightButtonDown += TreeView_PreviewMouseRightButtonDown;
        // WeakReferenceMessenger holds this recipient weakly, so the registration alone does not
        // keep the view alive; the message content is ignored.
        WeakReferenceMessenger.Default.Register<RefreshCodeInsightsViewMessage>(
            this,
            (_, _) => { Refresh(); });
    }

    private void Refresh()
    {
        try
        {
            // View is null until GroupBy has assigned a Source, and then nothing happens;
            // otherwise Filter runs again for each item and grouping and sorting are redone.
            _collectionViewSource.View?.Refresh();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to refresh code insights view.");
        }
    }

    private const string TreeViewBindingPath = "Groups";
    private const string KindAttribute = "Attributes.Kind";
    /// <summary>
    /// Service and file path read only the first target, so an insight with several targets is
    /// grouped under the first one alone.
    /// </summary>
    private const string ServiceAttribute = "Attributes.Targets[0].Service";
    private const string PriorityAttribute = "Attributes.Priority";
    private const string FilePathAttribute = "Attributes.Targets[0].FilePath";
    private const string TimestampAttribute = "Attributes.Timestamp";

    public void GroupBy(string propertyName)
    {
        try
        {
            Ensure.NotEmpty(propertyName, nameof(GroupBy));

            logger.LogTrace("Grouping code insights by '{name}'.", propertyName);

            // The filter is detached before the descriptions are cleared and attached again
            // afterwards, so repeated GroupBy calls never leave the handler attached twice.
            _collectionViewSource.Filter -= Filter;
            _collectionViewSource.GroupDescriptions.Clear();
            _collectionViewSource.SortDescriptions.Clear();

            // Priority is always a descending key, so it gets no ascending key of its own. For
            // example, GroupBy("Attributes.Kind") sorts by Kind ascending, then Priority
            // descending, then Timestamp descending, while grouping by priority sorts only by
            // Priority and Timestamp, both descending.
            if (propertyName != PriorityAttribute)
            {
                _collectionViewSource.SortDescriptions.Add(
                    new SortDescription(propertyName, ListSortDirection.Ascending));
            }

            _collectionViewSource.SortDescriptions.Add(
                new SortDescription(PriorityAttribute, ListSortDirection.Descending));
            _collectionViewSource.SortDescriptions.Add(
                new SortDescription(TimestampAttribute, ListSortDirection.Descending));

            // The converter sets the text of each group header; any path other than the three
            // listed ones, priority included, uses TitleConverter.
            PropertyGroupDescription groupDescription = propertyName switch
            {
                ServiceAttribute =>
                    new PropertyGroupDescription(propertyName, new ServiceGroupTitleConverter()),

                FilePathAttribute =>
                    new PropertyGroupDescription(propertyName, new FileNameGroupTitleConverter()),

                KindAttribute =>
                    new PropertyGroupDescription(propertyName, new KindTitleConverter()),

                _ =>
                    new PropertyGroupDescription(propertyName, new TitleConverter())
            };

            _collectionViewSource.GroupDescriptions.Add(groupDescription);
            _collectionViewSource.Filter += Filter;

            // ResetBinding runs last so that the new Source is viewed through the descriptions and
            // filter set above.
            ResetBinding();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to group code insights by '{name}'.", propertyName);
        }
    }

    public void OnShow()
    {
        telemetry.StartView(ViewName);
    }

    public void OnHide()
    {
        telemetry.StopView(ViewName);
    }

    private void Filter(object sender, FilterEventArgs e)
    {
        // Whether an item is accepted is left wholly to the view model, so changes to the filter
        // criteria belong there, followed by a Refresh.
        e.Accepted = viewModel.Filter(e.Item as CodeInsight);
    }

    public void Expand()
    {
        ExpandOrCollapseTreeView(treeView, true);
    }

    public void Collapse()
    {
        ExpandOrCollapseTreeView(treeView, false);
    }

    private void ExpandOrCollapseTreeView(TreeView treeView, bool expand)
    {
        // HasItems != true covers a null tree as well as an empty one.
        if (treeView?.HasItems != true) { return; }
        try
        {
            // Only top-level group items are expanded or collapsed. ContainerFromItem returns null
            // for an item whose container has not been generated yet, and the pattern match skips
            // that item.
            foreach (object groupItem in treeView.Items)
            {
                if (treeView.ItemContainerGenerator.ContainerFromItem(groupItem) is TreeViewItem groupTreeItem)
                {
                    groupTreeItem.IsExpanded = expand;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to expand or collapse tree view.");
        }
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (e is null) { return; }

        try
        {
            // The comparison is strict, so a width of 1000 keeps the stacked layout and 1001
            // switches to columns.
            if (e.NewSize.Width > ResponsiveDesignBreakpoint)
            {
                ConfigureHorizontalView();
            }
            else
            {
                ConfigureVerticalView();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred in code insights view.");
        }
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Only a change of selection resizes the panel. ActualWidth is checked against the
            // same breakpoint as OnSizeChanged, so the panel that gets sized matches the current
            // layout.
            if (e.PropertyName == nameof(ICodeInsightsViewModel.SelectedCodeInsight))
            {
                if (ActualWidth > ResponsiveDesignBreakpoint)
                {
                    ConfigureHorizontalPanel();
                }
                else
                {
                    ConfigureVerticalPanel();
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred in code insights view.");
        }
    }

    /// <summary>
    /// Both sizes are saved whichever layout is active, so the one that was not dragged keeps its
    /// current value.
    /// </summary>
    private void OnGridSplitterDragCompleted(object sender, DragCompletedEventArgs e)
    {
        // Save the insight panel's grid sizes after a splitter drag.
        insightPanelRowHeight = insightPanelRow.Height;
        insightPanelColumnWidth = insightPanelColumn.Width;
    }

    private void TreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject dependencyObject)
        {
            // A Run is text content rather than a visual element, so the search starts from its
            // Parent.
            TreeViewItem item = dependencyObject is Run run
                ? run.Parent.VisualUpwardSearch<TreeViewItem>()
                : dependencyObject.VisualUpwardSearch<TreeViewItem>();

            if (item is not null)
            {
                // The right-clicked item becomes the selection before anything else handles the
                // press, and marking it handled also stops the matching bubbling event.
                item.IsSelected = true;
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// The command is reached only when the view model is the concrete CodeInsightsViewModel; other
    /// implementations of the interface never get the selection.
    /// </summary>
    private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // TreeView.SelectedItem cannot be bound, so the selection reaches the view model here; a
        // group header selects nothing.
        (viewModel as CodeInsightsViewModel)?.SetSelectedCodeInsightCommand.Execute(e.NewValue);
    }

    private void RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        // Hyperlink clicks and the markdown link command both go to OpenHyperlink, and a missing
        // Uri or parameter is passed on as null.
        OpenHyperlink(e?.Uri?.ToString());
    }

    private void OpenMarkdownHyperlink(object sender, ExecutedRoutedEventArgs e)
    {
        OpenHyperlink(e?.Parameter?.ToString());
    }

    private void OpenHyperlink(string url)
    {
        navigator.TryNavigate(url);
    }

    private void ResetBinding()
    {
        // A new binding is set on each call and replaces the earlier ItemsSource binding.
        var treeViewBinding = new Binding(TreeViewBindingPath)
        {
            Source = _collectionViewSource,
        };

        treeView.SetBinding(ItemsControl.ItemsSourceProperty, treeViewBinding);

        // CodeInsights is read after initialization, so the source gets the collection as it
        // stands after that call.
        viewModel.InitializeCodeInsights();

        // Assigning Source creates a new view that applies the current group, sort and filter
        // settings.
        _collectionViewSource.Source = viewModel.CodeInsights;
    }

    private void ConfigureVerticalPanel()
    {
        // With no selection, Auto shrinks the panel row to its content.
        if (viewModel.SelectedCodeInsight is null)
        {
            insightPanelRow.Height = GridLength.Auto;
        }
        else
        {
            if (insightPanelRowHeight.HasValue)
            {
                insightPanelRow.Height = insightPanelRowHeight.Value;
            }
            else
            {
                // With no size saved from a splitter drag, the panel falls back to a one-star
                // share.
                insightPanelRow.Height = new GridLength(1, GridUnitType.Star);
            }
        }
    }

    private void ConfigureHorizontalPanel()
    {
        if (viewModel.SelectedCodeInsight is null)
        {
            // Mirrors ConfigureVerticalPanel, but sizes the column used by the side-by-side
            // layout.
            insightPanelColumn.Width = GridLength.Auto;
        }
        else
        {
            if (insightPanelColumnWidth.HasValue)
            {
                insightPanelColumn.Width = insightPanelColumnWidth.Value;
            }
            else
            {
                insightPanelColumn.Width = new GridLength(1, GridUnitType.Star);
            }
        }
    }

    private void ConfigureVerticalView()
    {
        // Stacked layout: every element sits in column 0 and spans all three columns, with the
        // tree in row 0, the splitter in row 1 and the detail viewer in row 2.
        Grid.SetColumn(treeView, 0);
        Grid.SetColumn(gridSplitter, 0);
        Grid.SetColumn(scrollViewer, 0);

        Grid.SetRow(treeView, 0);
        Grid.SetRow(gridSplitter, 1);
        Grid.SetRow(scrollViewer, 2);

        Grid.SetColumnSpan(treeView, 3);
        Grid.SetColumnSpan(gridSplitter, 3);
        Grid.SetColumnSpan(scrollViewer, 3);

        Grid.SetRowSpan(treeView, 1);
        Grid.SetRowSpan(gridSplitter, 1);
        Grid.SetRowSpan(scrollViewer, 1);

        gridSplitter.Height = SplitterHeight;
        // NaN lets the splitter stretch across the full width and clears the fixed width set by
        // the horizontal layout.
        gridSplitter.Width = double.NaN;
        gridSplitter.BorderThickness = new Thickness(0, 1, 0, 0);
    }

    private void ConfigureHorizontalView()
    {
        // Side-by-side layout: the tree, splitter and detail viewer take columns 0, 1 and 2, and
        // each spans all three rows.
        Grid.SetColumn(treeView, 0);
        Grid.SetColumn(gridSplitter, 1);
        Grid.SetColumn(scrollViewer, 2);

        Grid.SetRow(treeView, 0);
        Grid.SetRow(gridSplitter, 0);
        Grid.SetRow(scrollViewer, 0);

        Grid.SetColumnSpan(treeView, 1);
        Grid.SetColumnSpan(gridSplitter, 1);
        Grid.SetColumnSpan(scrollViewer, 1);

        Grid.SetRowSpan(treeView, 3);
        Grid.SetRowSpan(gridSplitter, 3);
        Grid.SetRowSpan(scrollViewer, 3);

        // NaN clears the fixed height set by the vertical layout, so the splitter stretches to
        // full height at the fixed width.
        gridSplitter.Height = double.NaN;
        gridSplitter.Width = SplitterWidth;
        gridSplitter.BorderThickness = new Thickness(1, 0, 0, 0);
    }
}
