/*
 * Runs several profiling tool windows, each tied by an integer id to a record of service name,
 * environment, profile type and frame key. A ShowProfilesMessage from the weak reference messenger
 * either shows the window whose record has the same service name, re-initializing its view model
 * when a frame key is given, or stores a new record under the next id and shows that window.
 * CreateAsync builds the view and, when a record exists for the id, attaches a new view model
 * initialized from it. SetPane links each pane back to this object so the pane's OnClose can
 * remove the record and dispose its view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;

using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Resources;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Extension.VS2022;
using Datadog.VisualStudio.Shared.Views.ToolWindows;

using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Profiling view hosts the ProfilingView.
    /// </summary>
    public class ProfilingToolWindow : BaseToolWindow<ProfilingToolWindow>
    {
        /// <summary>
        /// Window id to record; entries are added in Receive and removed in the pane's OnClose.
        /// </summary>
        private readonly Dictionary<int, ProfilingViewInstance> Instances = new();

        /// <summary>
        /// Last id handed out; it is pre-incremented before use, so ids start at 1 and 0 never
        /// becomes a key.
        /// </summary>
        private int windowCounter;

        /// <summary>
        /// Pane type returned by PaneType; it reaches its owner's records through the two
        /// properties below.
        /// </summary>
        [Guid("8B8D9F81-07CB-46A9-A3D3-7769590F8546")]
        public class ProfilingToolWindowPane : BaseToolWindowPane
        {
            /// <summary>
            /// Both properties are filled in by SetPane.
            /// </summary>
            public int ToolWindowId { get; set; }

            public ProfilingToolWindow? ToolWindow { get; set; }

            protected override void OnClose()
            {
                try
                {
                    // A repeated close for an id whose record is already gone skips removal and
                    // disposal and only runs the base close.
                    if (ToolWindow.Instances.TryGetValue(ToolWindowId, out var instanceInfo))
                    {
                        // we get called multiple time for the same window for some reason. In between them,
                        // the ViewModel gets disposed. subsequently, calling dispose on this event within
                        // ProfilingView.OnClose actually causes the ServiceName to get cleared in the next
                        // invocation of OnClose.
                        // This seems to be okay, because the Dispose method just sets public properties to
                        // empty strings.

                        ToolWindow.Instances.Remove(ToolWindowId);
                        // The view model is null if CreateAsync never attached one to this record.
                        instanceInfo.ViewModel?.Dispose();
                    }

                    base.OnClose();
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so closing the window carries on.
                    ex.Log("Failed to close profiling tool window.");
                }
            }
        }

        public override Type PaneType => typeof(ProfilingToolWindowPane);

        public ProfilingToolWindow()
        {
            // The weak reference messenger does not keep this window alive through the
            // registration.
            WeakReferenceMessenger.Default.Register<ShowProfilesMessage>(this, Receive);
        }

        public override string GetTitle(int toolWindowId)
        {
            // A window with a record is titled by its service name; any other id gets the default
            // title.
            if (Instances.TryGetValue(toolWindowId, out var instanceInfo))
            {
                return instanceInfo.ServiceName;
            }

            return Datadog.VisualStudio.Core.Resources.Strings.ProfilingToolWindowTitle;
        }

        public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
        {
            try
            {
                // The view and view model come from the package's toolkit dependency injection
                // container.
                var serviceProvider = await this.Package.GetServiceAsync<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();
                var view = serviceProvider.GetService<IProfilingView, ProfilingView>();

                // sigh. CreateAsync gets called as the window is getting closed.
                // we want to keep the ViewModel alive, since the Window can be restored from this state.
                // If the user explicitly closes the window, ProfilingToolWindowPane.OnClose gets called
                // and the instance is disposed and removed from the Instances map.
                if (Instances.TryGetValue(toolWindowId, out var instanceInfo))
                {
                    // A new view model is made on every create and replaces any earlier one on the
                    // record.
                    var viewModel = serviceProvider.GetService<ProfilingViewModel, ProfilingViewModel>();

                    view.DataContext = viewModel;

                    instanceInfo.ViewModel = viewModel;

                    // Without a frame key only the service name is passed; with one, the
                    // environment, profile type and frame key go along too. Neither call is
                    // awaited, so the view is returned before loading ends.
                    if (string.IsNullOrEmpty(instanceInfo.FrameKey))
                    {
                        viewModel.InitializeAsync(instanceInfo.ServiceName).Forget();
                    }
                    else
                    {
                        viewModel.InitializeAsync(
                                instanceInfo.ServiceName,
                                instanceInfo.Environment,
                                instanceInfo.ProfileTypeId,
                                instanceInfo.FrameKey)
                           .Forget();
                    }
                }

                // With no record for the id, the view is returned without a DataContext.
                return view;
            }
            catch (Exception ex)
            {
                ex.Log("Failed to create profiling tool window.");
                // Null is returned to the toolkit when creation fails.
                return null;
            }
        }

        public override void SetPane(ToolWindowPane pane, int toolWindowId)
        {
            base.SetPane(pane, toolWindowId);

            // Only panes of this type get the back link that OnClose depends on.
            if (pane is ProfilingToolWindowPane profilingWindowPane)
            {
                profilingWindowPane.ToolWindow = this;
                profilingWindowPane.ToolWindowId = toolWindowId;
            }
        }

        private void Receive(object recipient, ShowProfilesMessage message)
        {
            try
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                // With no match, FirstOrDefault yields a default pair whose key is 0, which the
                // lookup below never finds, so a new window is made.
                var instance = Instances.FirstOrDefault(kv => kv.Value?.ServiceName == message.ServiceName);

                // If an instance exists for the service name, focus that window.
                // Otherwise, create a new instance.
                if (Instances.Any() && Instances.TryGetValue(instance.Key, out var instanceInfo))
                {
                    // An existing window is re-initialized only when the message names a frame and
                    // a view model is attached; otherwise it is just brought forward.
                    if (instanceInfo.ViewModel != null && !string.IsNullOrEmpty(message.FrameKey))
                    {
                        instanceInfo.ViewModel.InitializeAsync(
                                                 message.ServiceName,
                                                 message.Environment,
                                                 message.ProfileTypeId,
                                                 message.FrameKey)
                                    .Forget();
                    }

                    ShowAsync(instance.Key).FireAndForget();
                }
                else
                {
                    // The record keeps the message's values so CreateAsync can initialize the view
                    // model once the window exists.
                    var newInstance = new ProfilingViewInstance
                    {
                        FrameKey = message.FrameKey,
                        Environment = message.Environment,
                        ServiceName = message.ServiceName,
                        ProfileTypeId = message.ProfileTypeId
                    };

                    // The first new service gets id 1, the next a different service gets id 2.
                    Instances.Add(++windowCounter, newInstance);

                    // Showing the new id leads the toolkit to call CreateAsync for it, which finds
                    // the record just added.
                    ShowAsync(windowCounter).FireAndForget();
                }
            }
            catch (Exception ex)
            {
                ex.Log();
            }
        }
    }
}
