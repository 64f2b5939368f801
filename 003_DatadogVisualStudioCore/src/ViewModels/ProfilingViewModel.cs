/*
 * Backs a profiling view: it loads a service's environments, profile types and profile from a
 * Datadog client, derives the top functions, and builds caller and callee call trees for the
 * selected one. InitializeAsync must run first. It fills the selections and ends in
 * GetProfileAsync, which sets Profile and TopFunctions. RefreshAsync later repeats only that
 * profile fetch with the current selections. IsBusy keeps loads from overlapping. Call trees are
 * cached on each TopFunction, and navigation checks are cached on each frame. Solution-state
 * messages arrive through the messenger and are applied via the dispatcher.
 */
#nullable enable
namespace Datadog.VisualStudio.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Datadog.VisualStudio.Core.Messages;
    using Datadog.VisualStudio.Core.Models;
    using Datadog.VisualStudio.Core.Models.Profiles;
    using Datadog.VisualStudio.Core.Services;

    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using CommunityToolkit.Mvvm.Messaging;

    public partial class ProfilingViewModel : ObservableRecipient, IRecipient<SolutionChangedMessage>, IDisposable
    {
        private const int MaxProfiles = 100;
        /// <summary>
        /// Page size sent with every profile request built in GetProfileAsync.
        /// </summary>
        private const int DefaultProfilesLimit = 100;
        /// <summary>
        /// Number of top functions taken from a fetched profile.
        /// </summary>
        private const int DefaultTopFunctionsLimit = 25;
        /// <summary>
        /// Placeholder label for the environment and profile-type lists while the API calls are
        /// still running.
        /// </summary>
        private const string Loading       = "Loading...";
        /// <summary>
        /// Set only by Dispose; CanRefresh and RefreshAsync check it so a disposed instance stops
        /// refreshing.
        /// </summary>
        private       bool   disposed      = false;
        private readonly ILogger logger;
        private readonly ISessionContext session;
        private readonly IDispatcher dispatcher;
        private readonly ISymbolLocator symbolLocator;
        private readonly IDatadogClientFactory datadogClientFactory;

        [ObservableProperty]
        private bool isCallerHierarchyTabSelected;

        [ObservableProperty]
        private IReadOnlyCollection<Frame>? callerHierarchy;

        [ObservableProperty]
        private IReadOnlyCollection<Frame>? calleeHierarchy;

        [ObservableProperty]
        private object? selectedCalleeHierarchyItem;

        [ObservableProperty]
        private object? selectedCallerHierarchyItem;

        [ObservableProperty]
        private int selectedTabIndex;

        [ObservableProperty]
        private string? serviceName;

        [ObservableProperty]
        private Profile? profile;

        [ObservableProperty]
        private ProfileType? selectedProfileType;

        [ObservableProperty]
        private TopFunction? selectedTopFunction;

        [ObservableProperty]
        private HostEnvironment? selectedEnvironment;

        [ObservableProperty]
        private string? selectedTimeframe;

        [ObservableProperty]
        private IReadOnlyCollection<ProfileType>? profileTypes;

        [ObservableProperty]
        private IReadOnlyCollection<TopFunction>? topFunctions;

        [ObservableProperty]
        private IReadOnlyCollection<HostEnvironment>? environments;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GoToSourceCommand))]
        private bool isSolutionOpen;

        /// <summary>
        /// CanGoToSource reads only this flag, so GoToSourceCommand is enabled exactly when
        /// EnsureCanGoToSourceAsync last set it true for the focused frame.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GoToSourceCommand))]
        private bool canExecuteGoToSource;

        /// <summary>
        /// Changing this raises IsNotBusy and re-queries RefreshCommand, so the refresh button
        /// disables itself while any load runs.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy))]
        [NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
        private bool isBusy;

        public ProfilingViewModel(
            ILogger logger,
            IDispatcher dispatcher,
            ISessionContext session,
            ISymbolLocator symbolLocator,
            IDatadogClientFactory datadogClientFactory)
        {
            this.logger = logger;
            this.session = session;
            this.dispatcher = dispatcher;
            this.symbolLocator = symbolLocator;
            this.datadogClientFactory = datadogClientFactory;

            IsActive = true; // Start listening for messages.
        }

        /// <summary>
        /// Copied once per instance from Timeframe.SupportedTimeframes; SelectedTimeframe holds one
        /// of these tokens.
        /// </summary>
        public string[] Timeframes { get; } = Timeframe.SupportedTimeframes.ToArray();

        public bool IsNotBusy
        {
            get
            {
                return !IsBusy;
            }
        }

        private bool CanRefresh()
        {
            // The refresh button should be disabled if the
            // view model has been disposed or is currently busy.
            return !disposed && !IsBusy;
        }

        private bool CanGoToSource()
        {
            return CanExecuteGoToSource;
        }

        /// <summary>
        /// Uses the session's environment slug and preselects no profile type or top function.
        /// </summary>
        public Task InitializeAsync(string serviceName)
        {
            return InitializeAsync(serviceName, session.EnvironmentSlug, null, null);
        }

        public async Task InitializeAsync(
            string service,
            string environment,
            string? profileTypeId = null,
            string? topFunctionKey = null)
        {
            try
            {
                // Everything below sets bound properties, so the method moves to the main thread
                // before the first assignment.
                await dispatcher.SwitchToMainThreadAsync();
                // Raised before any API call and cleared in finally, so a failed load never leaves
                // the view stuck busy.
                IsBusy = true;

                ServiceName = service;
                IsSolutionOpen = session.IsSolutionOpen;
                SelectedTimeframe = session.Timeframe?.Token;

                // A missing or unparseable session token falls back to the default timeframe, and
                // its token is written back so GetProfileAsync parses the same value later.
                if (string.IsNullOrEmpty(SelectedTimeframe) || !Timeframe.TryParse(SelectedTimeframe, out var timeframe))
                {
                    // If the session context does not have a valid timeframe, use the default one.
                    timeframe = Timeframe.Default();
                    SelectedTimeframe = timeframe.Token;
                }

                // Set initial values, then query the API to get the real values.
                Environments = [new(Loading, null, false)];
                SelectedEnvironment = Environments.FirstOrDefault();
                ProfileTypes = [new() { Attributes = new ProfileTypeAttributes() { Label = Loading } }];
                SelectedProfileType = ProfileTypes.FirstOrDefault();

                // One client serves every call below, including GetProfileAsync, and is disposed
                // when the method exits.
                using var client = datadogClientFactory.CreateSecuredClient();
                Environments = await client.GetEnvironmentsAsync();

                // If the requested slug is not among the returned environments (e.g. "staging"
                // absent), the API's default environment is selected instead.
                var env = Environments.FirstOrDefault(env => env.Slug == environment);
                env ??= await client.GetDefaultEnvironmentAsync();
                SelectedEnvironment = env;

                // Only the first analytics entry is used; its family decides which profile types
                // are fetched next.
                var analytics = (await client.GetProfileAnalyticsAsync(service, SelectedEnvironment?.Slug, timeframe)).FirstOrDefault();
                var family = analytics?.Attributes?.Keys?.Family;

                if (string.IsNullOrEmpty(family))
                {
                    // Lands in the catch below, so it is only logged; the placeholder profile type
                    // stays selected and no profile is fetched.
                    throw new Exception("Service family not found.");
                }

                ProfileTypes = await client.GetProfileTypesAsync(family);

                // Without an id, the first type listing this family in DefaultForFamilies is
                // chosen; otherwise the id must match exactly. No match gives null, which makes
                // GetProfileAsync throw.
                SelectedProfileType = string.IsNullOrEmpty(profileTypeId) ?
                                        ProfileTypes!.FirstOrDefault(pt => pt.Attributes?.DefaultForFamilies != null && pt.Attributes.DefaultForFamilies.Contains(family)) :
                                        ProfileTypes!.FirstOrDefault(pt => pt.Id == profileTypeId);

                await GetProfileAsync(client); // This sets the TopFunctions

                if (!string.IsNullOrEmpty(topFunctionKey))
                {
                    // The key is looked up in the freshly fetched list; if it is absent, the
                    // selection becomes null and the caller tree call returns without doing
                    // anything.
                    SelectedTopFunction = TopFunctions?.FirstOrDefault(topFunction => topFunction.Key == topFunctionKey);
                    await InitializeCallerHierarchyAsync(SelectedTopFunction);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, not rethrown, so awaiting callers never observe a failed
                // initialization.
                logger.Log(ex, "Failed to initialize profiling view model.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This is called when a message is received from the message queue.
        /// This view model subscribes to the message queue in the constructor, via 'IsActive = true'.
        /// This is not a command, and error handling is done in this method, because
        /// we don't want exceptions to propagate higher up the call stack.
        /// </summary>
        public void Receive(SolutionChangedMessage message)
        {
            // The property change is handed to the dispatcher rather than set on the thread that
            // delivered the message.
            dispatcher.FireAndForget(() =>
            {
                IsSolutionOpen = message.IsSolutionOpen;
                return;
            });
        }

        [RelayCommand(CanExecute = nameof(CanRefresh))]
        public async Task RefreshAsync()
        {
            // Repeats CanRefresh because the method is public and can be called without going
            // through the command's CanExecute.
            if (disposed || IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                // Environments and profile types are not reloaded; only the profile for the
                // current selections is fetched again.
                using var client = datadogClientFactory.CreateSecuredClient();

                await GetProfileAsync(client);
            }
            catch (Exception e)
            {
                // note: It is not easy to get details when refresh fails because the RelayCommand
                // swallows the exception.
                logger.Log(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        [RelayCommand(CanExecute = nameof(CanGoToSource))]
        private async Task GoToSourceAsync(Frame? frame)
        {
            // Navigation is only supported for NetProfile; the flag is checked again because the
            // method can run without the command's CanExecute.
            if (frame == null || Profile == null || Profile is not NetProfile || !CanExecuteGoToSource)
            {
                return;
            }

            try
            {
                // The four lookup values come from the frame through Profile.GetString under these
                // keys and are passed to the locator unchanged.
                var assembly = Profile.GetString(frame, "assembly");
                var className = Profile.GetString(frame, "class");
                var method = Profile.GetString(frame, "method");
                var signature = Profile.GetString(frame, "methodSignature");

                await symbolLocator.GoToSourceAsync(assembly, className, method, signature);
            }
            catch (Exception e)
            {
                logger.Log(e);
            }
        }

        /// <summary>
        /// Determine if navigating to the symbol in the frame is possible.
        /// If it is possible, the command is enabled.
        /// </summary>
        [RelayCommand]
        private async Task EnsureCanGoToSourceAsync(Frame? frame)
        {
            if (frame == null)
            {
                return;
            }

            try
            {
                // The locator is queried only once per frame; its answer is cached in the frame's
                // nullable CanGoToSource.
                if (!frame.CanGoToSource.HasValue)
                {
                    var assembly = Profile.GetString(frame, "assembly");
                    var className = Profile.GetString(frame, "class");
                    var method = Profile.GetString(frame, "method");
                    var signature = Profile.GetString(frame, "methodSignature");
                    frame.CanGoToSource = await symbolLocator.CanGoToSourceAsync(assembly, className, method, signature);
                }

                // Example: a resolvable frame with no solution open gives false, so
                // GoToSourceCommand stays disabled. Unresolved or null cached values also count as
                // false.
                CanExecuteGoToSource = frame.CanGoToSource.GetValueOrDefault() && IsNotBusy && IsSolutionOpen && Profile is NetProfile;
            }
            catch (Exception e)
            {
                // Any failure disables navigation instead of leaving the previous frame's result
                // in place.
                CanExecuteGoToSource = false;
                logger.Log(e, "Failed to ensure can go to source.");
            }
        }

        [RelayCommand]
        private async Task InitializeCallerHierarchyAsync(TopFunction? topFunction)
        {
            if (string.IsNullOrEmpty(topFunction?.Key))
            {
                return;
            }

            try
            {
                // The first request builds the tree on the thread pool and stores it on the top
                // function, so selecting it again reuses that tree.
                if (topFunction.CallerHierarchy == null)
                {
                    CallerHierarchy = topFunction.CallerHierarchy = await Task.Run(() => CallTree.Create(Profile, topFunction.Key, isCaller: true));
                }
                else
                {
                    CallerHierarchy = topFunction.CallerHierarchy;
                }
            }
            catch (Exception e)
            {
                logger.Log(e, "Failed to initialize caller hierarchy.");
            }
        }

        [RelayCommand]
        private async Task InitializeCalleeHierarchyAsync(TopFunction? topFunction)
        {
            if (string.IsNullOrEmpty(topFunction?.Key))
            {
                return;
            }

            try
            {
                if (topFunction.CalleeHierarchy == null)
                {
                    // Same caching as the caller tree, built with isCaller set to false.
                    CalleeHierarchy = topFunction.CalleeHierarchy = await Task.Run(() => CallTree.Create(Profile, topFunction.Key, isCaller: false));
                }
                else
                {
                    CalleeHierarchy = topFunction.CalleeHierarchy;
                }
            }
            catch (Exception e)
            {
                logger.Log(e, "Failed to initialize callee hierarchy.");
            }
        }

        [RelayCommand]
        private void ExpandCallHierarchy()
        {
            try
            {
                // Acts on the tree of whichever tab IsCallerHierarchyTabSelected marks as active.
                var tabHierarchy = IsCallerHierarchyTabSelected ? CallerHierarchy : CalleeHierarchy;

                if (tabHierarchy?.Any() == true)
                {
                    // The using scope releases the dispatcher's DisableProcessing handle even if a
                    // node's Expand throws.
                    using (dispatcher.DisableProcessing())
                    {
                        foreach (var node in tabHierarchy)
                        {
                            node.Expand();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(e, "Failed to expand call hierarchy.");
            }
        }

        [RelayCommand]
        private void CollapseCallHierarchy()
        {
            try
            {
                var tabHierarchy = IsCallerHierarchyTabSelected ? CallerHierarchy : CalleeHierarchy;

                if (tabHierarchy?.Any() == true)
                {
                    using (dispatcher.DisableProcessing())
                    {
                        // Only the first root node is collapsed, with both flags true; other roots
                        // keep their state.
                        tabHierarchy.First().Collapse(true, true);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log(e, "Failed to collapse call hierarchy.");
            }
        }

        [RelayCommand]
        private void SelectCallHierarchyTab(int index)
        {
            // Negative indexes such as -1 are ignored, leaving the current tab selected.
            if (index >= 0)
            {
                SelectedTabIndex = index;
            }
        }

        private async Task GetProfileAsync(IDatadogClient client)
        {
            // These checks throw into the catch blocks of InitializeAsync or RefreshAsync, where
            // the error is logged and IsBusy is cleared.
            if (string.IsNullOrEmpty(ServiceName))
            {
                throw new ArgumentException("Service name is required.");
            }

            if (string.IsNullOrEmpty(SelectedEnvironment?.Slug))
            {
                throw new ArgumentException("Environment slug is required.");
            }

            if (string.IsNullOrEmpty(SelectedProfileType?.Id))
            {
                throw new ArgumentException("Profile type id is required.");
            }

            // The token is parsed again so each refresh uses the Start and End of the currently
            // selected timeframe.
            if (string.IsNullOrEmpty(SelectedTimeframe) || !Timeframe.TryParse(SelectedTimeframe, out var timeframe))
            {
                throw new ArgumentOutOfRangeException(nameof(SelectedTimeframe));
            }

            Profile = await client.GetProfileAsync(
                          new(
                              SelectedProfileType.Id!,
                              ServiceName!,
                              SelectedEnvironment.Slug!,
                              DefaultProfilesLimit,
                              timeframe.Start,
                              timeframe.End));

            // A null profile leaves TopFunctions null and skips the navigation checks below.
            TopFunctions = Profile?.GetTopFunctions(DefaultTopFunctionsLimit);

            // Try to determine if the top function can be navigated to.
            if (TopFunctions != null && Profile is NetProfile)
            {
                // Checks run one at a time, each awaited, so a slow locator delays the end of the
                // load and keeps IsBusy raised.
                foreach (var topFunction in TopFunctions)
                {
                    await EnsureCanGoToSource(topFunction);
                }
            }
        }

        private async Task EnsureCanGoToSource(TopFunction topFunction)
        {
            try
            {
                // Only the first frame of each top function decides whether that function can be
                // navigated to.
                var frame = topFunction.Frames?.FirstOrDefault();

                if (frame != null)
                {
                    var assembly = Profile.GetString(frame, "assembly");
                    var className = Profile.GetString(frame, "class");
                    var method = Profile.GetString(frame, "method");
                    var signature = Profile.GetString(frame, "methodSignature");
                    topFunction.CanGoToSource = await symbolLocator.CanGoToSourceAsync(assembly, className, method, signature);
                }
            }
            catch (Exception e)
            {
                // A failure is logged for this function only; its CanGoToSource stays unchanged
                // and the loop moves on to the next one.
                logger.Log(e, $"Failed to ensure top function '{topFunction.Key}' can go to source.");
            }
        }

        /// <summary>
        /// The call trees belong to the profile they were built from.
        /// </summary>
        partial void OnProfileChanged(Profile? value)
        {
            // Clears only the trees shown by the view; the next
            // InitializeCaller/CalleeHierarchyAsync call supplies a tree for the new profile.
            CallerHierarchy = null;
            CalleeHierarchy = null;
        }

        public void Dispose()
        {
            // Stops message delivery, and the disposed flag makes later refresh attempts return
            // without doing anything.
            IsActive = false;
            disposed = true;
        }
    }
}
