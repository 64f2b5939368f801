/*
 * Code-behind for a profiler tool window that reports showing and hiding to telemetry under one
 * view name and passes hyperlink requests to the navigator. It turns picker selection changes into
 * commands on the view model held in DataContext. Double-clicks either open the selected top
 * function or toggle a call-tree frame, and disposal releases the view model and detaches it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Models;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Frame = Datadog.VisualStudio.Core.Models.Frame;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for ContinuousProfilerView.xaml
    /// </summary>
    public sealed partial class ContinuousProfilerView : UserControl, IContinuousProfilerView, IToolWindowPane, IDisposable
    {
        /// <summary>
        /// StartView and StopView get this same name, so both calls refer to one tracked view.
        /// </summary>
        private const string ViewName = "Continuous Profiler";

        private readonly ILogger logger = null!;
        private readonly INavigator navigator = null!;
        private readonly ITelemetryClient telemetry;

        public ContinuousProfilerView(ILogger logger, INavigator navigator, ITelemetryClient telemetry)
        {
            this.logger = logger;
            this.navigator = navigator;
            this.telemetry = telemetry;
            // The fields are assigned before InitializeComponent, so any handler the markup raises
            // while loading finds them set.
            this.InitializeComponent();
        }

        public void OnShow()
        {
            telemetry.StartView(ViewName);
        }

        public void OnHide()
        {
            telemetry.StopView(ViewName);
        }

        private void IgnoreRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling, so ancestors such as a scroll
            // viewer don't scroll to the element that asked to be brought into view.
            e.Handled = true;
        }

        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // When the event args are null, a null Uri is passed on, and TryNavigate decides what
            // to do with it.
            navigator.TryNavigate(e?.Uri);
        }

        private void TopFunctionMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If DataContext is not this view model, the double-click does nothing.
            if (this.DataContext is IContinuousProfilerViewModel vm)
            {
                vm.GoToSelectedTopFunction();
            }
        }

        /// <summary>
        /// Each step of the view model selects the next picker's value, and each selection runs the
        /// next step here: a new view model gets its timeframes, an environment or timeframe the
        /// services, a service its profile analytics (versions), an analytics entry its profile
        /// types and a profile type the profile. Each step clears the selections after it, and
        /// returns early while one it needs is empty.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) => RunCommand(vm => vm.GetTimeframesCommand);

        private void EnvironmentOrTimeframeSelectionChanged(object sender, SelectionChangedEventArgs e) => RunCommand(vm => vm.GetServicesCommand);

        private void ServiceSelectionChanged(object sender, SelectionChangedEventArgs e) => RunCommand(vm => vm.GetProfileAnalyticsCommand);

        private void ProfileAnalyticsSelectionChanged(object sender, SelectionChangedEventArgs e) => RunCommand(vm => vm.GetProfileTypesCommand);

        private void ProfileTypeSelectionChanged(object sender, SelectionChangedEventArgs e) => RunCommand(vm => vm.GetProfileCommand);

        private void RunCommand(Func<ContinuousProfilerViewModel, ICommand> command)
        {
            // This needs the concrete view model type whose command properties the selectors
            // return. With any other or a null DataContext, the selection change does nothing.
            if (this.DataContext is ContinuousProfilerViewModel vm)
            {
                // Execute is called with a null parameter and without checking CanExecute first.
                command(vm).Execute(null);
            }
        }

        private void CallTreeItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any exception from Toggle is logged here instead of escaping the event handler.
            try
            {
                // Only a DataGridRow whose item is a Frame is toggled, and double-clicks from
                // other senders are ignored.
                if (sender is DataGridRow { Item: Frame frame })
                {
                    frame.Toggle();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to handle call tree item double-click.");
            }
        }

        public void Dispose()
        {
            // Only a disposable DataContext is disposed and cleared. Clearing it raises
            // DataContextChanged, where RunCommand finds no view model and does nothing.
            if (this.DataContext is IDisposable disposable)
            {
                disposable.Dispose();
                this.DataContext = null;
            }
        }
    }
}
