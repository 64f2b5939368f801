/*
 * Drives the continuous profiler tool window: once the user is signed in, it loads one
 * environment, timeframe, service, analytics entry and profile type after another, then fetches a
 * profile and derives its top functions and call trees. The service, analytics, profile-type and
 * profile loaders clear everything downstream of themselves on the dispatcher first. Each then
 * fetches through a secured client created for that call and publishes the results back through
 * the dispatcher. The view, or the previous step, triggers the next step by setting the next
 * selection. Each failure is logged, recorded in telemetry and passed to StopLoading so that no
 * picker stays in its loading state. Sign-in changes arrive as UserSignInMessage through the
 * messenger while the instance is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Profiles;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Action = System.Action;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class ContinuousProfilerViewModel : ObservableRecipient, IContinuousProfilerViewModel, IDisposable, IRecipient<UserSignInMessage>
{
    /// <summary>
    /// Passed to GetTopFunctions by both GetProfileAsync and JustMyCodeAsync, so toggling Just My
    /// Code keeps the same row limit as the first load.
    /// </summary>
    private const int RowCount = 25;
    /// <summary>
    /// Sent as the profile count in every ProfileRequest built by GetProfileAsync.
    /// </summary>
    private const int MaxProfiles = 100;
    /// <summary>
    /// Used as the view name on every telemetry action this class records.
    /// </summary>
    private const string ViewName = "Continuous Profiler";
    /// <summary>
    /// Set once by Dispose; the loaders check it only at entry, so a load already past its guard
    /// still finishes.
    /// </summary>
    private bool disposed;

    private readonly ILogger logger;
    private readonly IDispatcher dispatcher;
    private readonly ISessionContext session;
    private readonly ITelemetryClient telemetry;
    private readonly ISymbolLocator symbolLocator;
    private readonly IDatadogClientFactory clientFactory;
    private readonly IVisualStudioService visualStudio;

    /// <summary>
    /// The four loading flags start true in the constructor and are cleared by the step that fills
    /// their list or by StopLoading.
    /// </summary>
    [ObservableProperty] private bool isLoadingServices;
    [ObservableProperty] private bool isLoadingEnvironments;
    [ObservableProperty] private bool isLoadingProfileTypes;
    [ObservableProperty] private bool isLoadingProfileAnalytics;
    /// <summary>
    /// True only while GetProfileAsync is running; the generated setter also raises IsNotBusy and
    /// re-queries GetProfileCommand.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotBusy)), NotifyCanExecuteChangedFor(nameof(GetProfileCommand))] private bool isBusy;
    [ObservableProperty] private bool justMyCode;
    [ObservableProperty] private Profile profile;
    [ObservableProperty] private int selectedTabIndex;
    [ObservableProperty] private string selectedVersion;
    [ObservableProperty] private string selectedTimeframe;
    [ObservableProperty] private TopFunction selectedTopFunction;
    [ObservableProperty] private ProfileAnalytics selectedProfileAnalytics;
    [ObservableProperty] private object selectedCalleeHierarchyItem;
    [ObservableProperty] private object selectedCallerHierarchyItem;
    /// <summary>
    /// This selection and the next two feed CanLoadProfile, so each change re-queries
    /// GetProfileCommand.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GetProfileCommand))] private string selectedService;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GetProfileCommand))] private ProfileType selectedProfileType;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GetProfileCommand))] private HostEnvironment selectedEnvironment;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SignInCommand))] private bool isSignedIn;
    [ObservableProperty] private bool isCallerHierarchyTabSelected;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GoToSourceCommand))] private bool isSolutionOpen;
    /// <summary>
    /// Holds the answer for the last frame passed to EnsureCanGoToSourceAsync, not for each frame;
    /// CanGoToSource returns it unchanged.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GoToSourceCommand))] private bool canExecuteGoToSource;
    [ObservableProperty] private IReadOnlyCollection<string> versions;
    [ObservableProperty] private IReadOnlyCollection<string> services;
    [ObservableProperty] private IReadOnlyCollection<string> timeframes;
    [ObservableProperty] private IReadOnlyCollection<ProfileType> profileTypes;
    [ObservableProperty] private IReadOnlyCollection<ProfileAnalytics> profileAnalytics;
    [ObservableProperty] private IReadOnlyCollection<TopFunction> topFunctions;
    [ObservableProperty] private IReadOnlyCollection<HostEnvironment> environments;
    [ObservableProperty] private IReadOnlyCollection<Frame> callerHierarchy;
    [ObservableProperty] private IReadOnlyCollection<Frame> calleeHierarchy;

    /// <summary>
    /// Setting IsActive to true makes ObservableRecipient register this instance for
    /// UserSignInMessage; the loading flags start true so the pickers show loading until the first
    /// fetch.
    /// </summary>
    public ContinuousProfilerViewModel(ILogger logger, IDispatcher dispatcher, ISessionContext session, ISymbolLocator symbolLocator, ITelemetryClient telemetry, IDatadogClientFactory datadogClientFactory, IVisualStudioService visualStudio)
    {
        this.logger = logger;
        this.session = session;
        this.telemetry = telemetry;
        this.dispatcher = dispatcher;
        this.symbolLocator = symbolLocator;
        clientFactory = datadogClientFactory;
        this.visualStudio = visualStudio;
        IsActive = true;

        IsLoadingEnvironments = true;
        IsLoadingServices = true;
        IsLoadingProfileAnalytics = true;
        IsLoadingProfileTypes = true;
        // Only a starting snapshot; later sign-in changes arrive through Receive.
        IsSignedIn = session.IsSignedIn;
        IsSolutionOpen = session.IsSolutionOpen;
    }

    public bool IsNotBusy => !IsBusy;

    /// <summary>
    /// Fetches the environments and selects one. It returns early when the instance is disposed or
    /// the user is signed out.
    /// </summary>
    public async Task InitializeAsync()
    {
        var action = telemetry.StartAction("Initialize", ViewName, TelemetryActionType.Custom);

        try
        {
            if (disposed || !IsSignedIn)
            {
                return;
            }

            // The client lives only for this call and is disposed when the try block ends.
            using var client = clientFactory.CreateSecuredClient();

            var environments = await client.GetEnvironmentsAsync();
            dispatcher.Invoke(
                () =>
                {
                    IsLoadingEnvironments = false;
                    Environments = environments;

                    // A null or empty list leaves SelectedEnvironment as it was. Example: session
                    // slug "prod" with environments ["dev","staging"] finds no match, so ??= falls
                    // back to "dev".
                    if (environments?.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(session.Environment?.Slug))
                        {
                            SelectedEnvironment = environments.FirstOrDefault(env => env.Slug == session.Environment.Slug);
                        }

                        SelectedEnvironment ??= environments.FirstOrDefault();
                    }

                    // Raised so bindings read the timeframe again. The view runs the services step
                    // from the environment set above: an unchanged timeframe raises no
                    // SelectionChanged.
                    OnPropertyChanged(nameof(SelectedTimeframe));
                });

            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to initialize continuous profiler window.", ex);
            logger.LogError(ex, "Failed to initialize continuous profiler tool window.");
            // Resets all loading flags so a failed first load does not leave the pickers spinning.
            StopLoading();
        }
    }

    /// <summary>
    /// Async void, so every exception must be caught here; a missing top function or an empty frame
    /// list throws FrameNotFoundException, which is only logged.
    /// </summary>
    public async void GoToSelectedTopFunction()
    {
        try
        {
            var topFunction = SelectedTopFunction;
            var frame = topFunction?.Frames?.FirstOrDefault() ?? throw new FrameNotFoundException();

            // The can-go-to-source state must be worked out for this frame first, because
            // CanExecute reads the result of the last frame checked.
            await EnsureCanGoToSourceCommand.ExecuteAsync(frame);

            if (GoToSourceCommand.CanExecute(frame))
            {
                GoToSourceCommand.Execute(frame);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to go to source code of selected top function.");
        }
    }

    /// <summary>
    /// The call trees belong to the profile they were built from.
    /// </summary>
    partial void OnProfileChanged(Profile value)
    {
        // Setting both trees to null raises their change notifications, so the call-tree views
        // empty out as soon as a profile is cleared or replaced.
        CallerHierarchy = null;
        CalleeHierarchy = null;
    }

    /// <summary>
    /// Repeated calls do nothing; setting IsActive to false makes ObservableRecipient unregister
    /// the message handlers.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        disposed = true;
        IsActive = false;
    }

    private bool CanSignIn()
    {
        // Sign-in is offered only when the user is signed out and no profile load is running.
        return !IsBusy && !IsSignedIn;
    }

    private bool CanLoadProfile()
    {
        // Mirrors part of the guard in GetProfileAsync, which also requires a timeframe and an
        // environment slug.
        return !IsBusy && SelectedEnvironment != null && SelectedProfileType != null && !string.IsNullOrEmpty(SelectedService);
    }

    [RelayCommand(CanExecute = nameof(CanSignIn))]
    private void SignIn()
    {
        // The outcome does not come back here; it arrives later as a UserSignInMessage handled by
        // Receive.
        Messenger.Send<SignInRequestMessage>();
    }

    [RelayCommand]
    private void GetTimeframes()
    {
        // The supported list is assigned only once; later calls reuse it.
        Timeframes ??= Timeframe.SupportedTimeframes;

        var currentTimeframe = SelectedTimeframe;

        if (currentTimeframe == null)
        {
            // On the first call the session's timeframe token is used when it is present;
            // otherwise the default token is used. This call records no telemetry.
            SelectedTimeframe = string.IsNullOrEmpty(session.Timeframe?.Token) ? Timeframe.Default().Token : session.Timeframe.Token;
        }
        else
        {
            // Telemetry is recorded only when an existing selection is reapplied.
            telemetry.AddAction("GetTimeframes", ViewName, TelemetryActionType.Custom);

            // Workaround for updating combobox's selected item
            SelectedTimeframe = null;
            SelectedTimeframe = currentTimeframe;
        }
    }

    [RelayCommand]
    private async Task GetServicesAsync()
    {
        // Without an environment and a timeframe there is nothing to query, so no telemetry action
        // is started.
        if (disposed || SelectedEnvironment == null || SelectedTimeframe == null)
        {
            return;
        }

        var action = telemetry.StartAction("GetServices", ViewName, TelemetryActionType.Click);

        try
        {
            // Clears the service and everything below it before the request, so lists from the
            // previous environment or timeframe are not shown while loading.
            dispatcher.Invoke(
                () =>
                {
                    IsLoadingServices = true;
                    IsLoadingProfileAnalytics = true;
                    IsLoadingProfileTypes = true;
                    Services = null;
                    SelectedService = null;
                    ProfileAnalytics = null;
                    SelectedProfileAnalytics = null;
                    ProfileTypes = null;
                    SelectedProfileType = null;
                    Profile = null;
                    TopFunctions = null;
                });

            using var client = clientFactory.CreateSecuredClient();

            // The selected timeframe token is parsed into a time range for the query.
            var services = await client.GetServicesWithProfilingAsync(SelectedEnvironment.Slug, null, Timeframe.Parse(SelectedTimeframe));

            string service = null;

            // Picks the first server service that matches any session service, ignoring case.
            // Server order wins: services ["api","web"] with session ["WEB","API"] gives "api".
            if (session.Services?.Count > 0)
            {
                service = services.FirstOrDefault(
                    service =>
                    {
                        return session.Services.Any(svc => svc.Equals(service, StringComparison.InvariantCultureIgnoreCase));
                    });
            }

            // Falls back to the first service, or null for an empty list; a null list makes
            // FirstOrDefault throw, and the catch block handles it.
            service ??= services.FirstOrDefault();

            dispatcher.Invoke(
                () =>
                {
                    IsLoadingServices = false;
                    IsLoadingProfileAnalytics = false;
                    IsLoadingProfileTypes = false;
                    // The list is set before the service, as for the other pickers: a view drops a
                    // selection that is not in its items.
                    Services = services;
                    SelectedService = service;
                });

            telemetry.StopAction(action);
        }

        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to get services.", ex);
            StopLoading();
            logger.LogError(ex, "Failed to get services.");
        }
    }

    [RelayCommand]
    private async Task GetProfileAnalyticsAsync()
    {
        // Analytics need the service as well as the environment and timeframe.
        if (disposed || SelectedEnvironment == null || SelectedTimeframe == null || string.IsNullOrEmpty(SelectedService))
        {
            return;
        }

        var action = telemetry.StartAction("GetProfileAnalytics", ViewName, TelemetryActionType.Custom);

        try
        {
            // Clears the analytics, the profile types and the profile below them, but keeps the
            // service list and its selection.
            dispatcher.Invoke(
                () =>
                {
                    IsLoadingProfileAnalytics = true;
                    IsLoadingProfileTypes = true;
                    ProfileAnalytics = null;
                    SelectedProfileAnalytics = null;
                    ProfileTypes = null;
                    SelectedProfileType = null;
                    Profile = null;
                    TopFunctions = null;
                });

            using var client = clientFactory.CreateSecuredClient();

            var profileAnalyticsCollection = await client.GetProfileAnalyticsAsync(SelectedService, SelectedEnvironment.Slug, Timeframe.Parse(SelectedTimeframe));

            // An empty result counts as failure, so the catch block stops loading instead of
            // leaving empty pickers.
            if (profileAnalyticsCollection == null || profileAnalyticsCollection.Count == 0)
            {
                throw new ContinuousProfilerException("Profile anlytics not found.");
            }

            dispatcher.Invoke(
                () =>
                {
                    IsLoadingProfileAnalytics = false;
                    IsLoadingProfileTypes = false;
                    ProfileAnalytics = profileAnalyticsCollection;
                    // The first entry is selected by default; its family then drives
                    // GetProfileTypesAsync.
                    SelectedProfileAnalytics = profileAnalyticsCollection.FirstOrDefault();
                });

            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to get profile analytics.", ex);
            StopLoading();
            logger.LogError(ex, "Failed to get profile analytics.");
        }
    }

    [RelayCommand]
    private async Task GetProfileTypesAsync()
    {
        // Profile types also need a selected analytics entry, because that entry supplies the
        // service family.
        if (disposed || string.IsNullOrEmpty(SelectedService) || SelectedEnvironment == null || SelectedTimeframe == null || SelectedProfileAnalytics == null)
        {
            return;
        }

        var action = telemetry.StartAction("GetProfileTypes", ViewName, TelemetryActionType.Custom);

        try
        {
            dispatcher.Invoke(
                () =>
                {
                    IsLoadingProfileTypes = true;
                    ProfileTypes = null;
                    SelectedProfileType = null;
                    Profile = null;
                    TopFunctions = null;
                });

            // The family comes from the selected analytics entry's keys; when it is missing or
            // empty, the method throws and the catch block stops loading.
            var serviceFamily = SelectedProfileAnalytics?.Attributes?.Keys?.Family;

            if (string.IsNullOrEmpty(serviceFamily))
            {
                throw new ContinuousProfilerException("Service family not found.");
            }

            using var client = clientFactory.CreateSecuredClient();

            var profileTypes = await client.GetProfileTypesAsync(serviceFamily);
            // Prefers the type whose DefaultForFamilies contains the family. Example: family
            // "dotnet" with types [cpu, wall] where only wall lists "dotnet" selects wall.
            var profileType = profileTypes?.FirstOrDefault(pt => pt.Attributes?.DefaultForFamilies?.Contains(serviceFamily) == true);

            // Falls back to the first type. When profileTypes is null, the line above gives null
            // and this FirstOrDefault throws into the catch block.
            profileType ??= profileTypes.FirstOrDefault();
            dispatcher.Invoke(
                () =>
                {
                    IsLoadingProfileTypes = false;
                    ProfileTypes = profileTypes;
                    SelectedProfileType = profileType;
                });

            // The view also runs GetProfileCommand when the type is selected; the profile is
            // loaded here as well for callers without a view, and IsBusy keeps the two from
            // overlapping. GetProfileAsync handles its own errors, so this action is still stopped
            // as a success.
            await GetProfileAsync();
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to get profile types.", ex);
            StopLoading();
            logger.LogError(ex, "Failed to get profile types.");
        }
    }

    [RelayCommand]
    private async Task JustMyCodeAsync()
    {
        // Recomputes the top functions from the profile already loaded, without fetching again,
        // using the current JustMyCode value.
        var action = telemetry.StartAction("JustMyCode", ViewName, TelemetryActionType.Click);

        try
        {
            // The solution's method names and the ranking are produced on the thread pool; with no
            // profile the result is null, which empties the list.
            var topFunctions = await Task.Run(
                async () =>
                {
                    var methodNames = await visualStudio.GetAllMethodNamesInCurrentSolutionAsync();

                    return Profile?.GetTopFunctions(RowCount, methodNames, JustMyCode);
                });

            dispatcher.Invoke(() => TopFunctions = topFunctions);
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to toggle Just My Code filter.", ex);
            logger.LogError(ex, "Failed to toggle Just My Code filter.");
        }
    }

    [RelayCommand(CanExecute = nameof(CanLoadProfile))]
    private async Task GetProfileAsync()
    {
        // Repeats the CanExecute checks because GetProfileTypesAsync calls this method directly.
        // Checking IsBusy makes a second call return while the first one is running.
        if (disposed || IsBusy || string.IsNullOrEmpty(SelectedTimeframe) || string.IsNullOrEmpty(SelectedService) || string.IsNullOrEmpty(SelectedEnvironment?.Slug) || SelectedProfileType == null)
        {
            return;
        }

        var action = telemetry.StartAction("GetProfile", ViewName, TelemetryActionType.Custom);

        try
        {
            // IsBusy is raised on the dispatcher before the request, which disables
            // GetProfileCommand through its notification.
            dispatcher.Invoke(() =>
            {
                IsBusy = true;
                Profile = null;
                TopFunctions = null;
            });

            var timeframe = Timeframe.Parse(SelectedTimeframe);
            // The timeframe's start and end bound the request, together with the type id, service,
            // environment slug and MaxProfiles.
            var profileRequest = new ProfileRequest(SelectedProfileType.Id, SelectedService, SelectedEnvironment.Slug, MaxProfiles, timeframe.Start, timeframe.End);

            using var client = clientFactory.CreateSecuredClient();

            // A null profile is turned into an exception so that the catch block clears IsBusy.
            var profile = await client.GetProfileAsync(profileRequest) ?? throw new ContinuousProfilerException("Profile not found.");
            // The solution's method names let GetTopFunctions apply the Just My Code filter; this
            // work runs off the UI thread.
            var topFunctions = await Task.Run(
                async () =>
                {
                    var methodNames = await visualStudio.GetAllMethodNamesInCurrentSolutionAsync();

                    return profile.GetTopFunctions(RowCount, methodNames, JustMyCode);
                });

            // IsBusy is cleared together with publishing the results; on failure StopLoading
            // clears it instead.
            dispatcher.Invoke(() =>
            {
                IsBusy = false;
                Profile = profile;
                TopFunctions = topFunctions;
            });
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to get profile.", ex);
            StopLoading();
            logger.LogError(ex, "Failed to get profile.");
        }
    }

    private bool CanGoToSource()
    {
        return CanExecuteGoToSource;
    }

    [RelayCommand(CanExecute = nameof(CanGoToSource))]
    private async Task GoToSourceAsync(Frame frame)
    {
        // Navigation needs a NetProfile and a positive result from the last
        // EnsureCanGoToSourceAsync check.
        if (frame == null || Profile == null || Profile is not NetProfile || !CanExecuteGoToSource)
        {
            return;
        }

        var action = telemetry.StartAction("GoToSource", ViewName, TelemetryActionType.Click);

        try
        {
            // The frame's assembly, class, method and signature strings are looked up in the
            // profile and passed to the symbol locator.
            var assembly = Profile.GetString(frame, "assembly");
            var className = Profile.GetString(frame, "class");
            var method = Profile.GetString(frame, "method");
            var methodSignature = Profile.GetString(frame, "methodSignature");

            await symbolLocator.GoToSourceAsync(assembly, className, method, methodSignature);
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to go to source code.", ex);
            logger.LogError(ex, "Failed to go to source.");
        }
    }

    [RelayCommand]
    private async Task EnsureCanGoToSourceAsync(Frame frame)
    {
        if (disposed || frame == null)
        {
            return;
        }

        var action = telemetry.StartAction("EnsureCanGoToSource", ViewName, TelemetryActionType.Custom);

        try
        {
            // The answer is cached on the frame: null means it was never checked, so only the
            // first check for each frame calls the symbol locator.
            if (frame.CanGoToSource == null)
            {
                frame.CanGoToSource = await symbolLocator.CanGoToSourceAsync(Profile.GetString(frame, "assembly"), Profile.GetString(frame, "class"), Profile.GetString(frame, "method"), Profile.GetString(frame, "methodSignature"));
            }

            // A null cached answer reads as false.
            CanExecuteGoToSource = frame.CanGoToSource.GetValueOrDefault();
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing profile, disables navigation instead of keeping the
            // previous frame's answer.
            CanExecuteGoToSource = false;
            telemetry.StopActionWithError(action, "Failed to ensure can go to source.", ex);
            logger.LogError(ex, "Failed to ensure can go to source.");
        }
    }

    [RelayCommand]
    private async Task InitializeCallerHierarchyAsync(TopFunction topFunction)
    {
        try
        {
            // The caller tree is cached on the top function, so selecting it again reuses the tree
            // built the first time.
            if (disposed || topFunction == null || string.IsNullOrEmpty(topFunction.Key))
            {
                return;
            }

            if (topFunction.CallerHierarchy == null)
            {
                // Built on the thread pool with true for the caller direction; the same tree is
                // stored on the top function and shown.
                CallerHierarchy = topFunction.CallerHierarchy = await Task.Run(() => CallTree.Create(Profile, topFunction.Key, true));
            }
            else
            {
                CallerHierarchy = topFunction.CallerHierarchy;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to initialize caller hierarchy.");
        }
    }

    [RelayCommand]
    private async Task InitializeCalleeHierarchyAsync(TopFunction topFunction)
    {
        try
        {
            if (disposed || topFunction == null || string.IsNullOrEmpty(topFunction.Key))
            {
                return;
            }

            if (topFunction.CalleeHierarchy == null)
            {
                // Same as the caller tree, but with false for the callee direction.
                CalleeHierarchy = topFunction.CalleeHierarchy = await Task.Run(() => CallTree.Create(Profile, topFunction.Key, false));
            }
            else
            {
                CalleeHierarchy = topFunction.CalleeHierarchy;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to initialize callee hierarchy.");
        }
    }

    [RelayCommand]
    private void ExpandCallHierarchy()
    {
        var action = telemetry.StartAction("ExpandCallHierarchy", ViewName, TelemetryActionType.Click);

        try
        {
            // Acts on whichever tree the selected tab shows.
            var callHierarchy = IsCallerHierarchyTabSelected ? CallerHierarchy : CalleeHierarchy;

            if (callHierarchy != null && callHierarchy.Count > 0)
            {
                // Dispatcher processing is held back while every root node expands, so the call
                // tree grid does not re-render after each change.
                using (dispatcher.DisableProcessing())
                {
                    foreach (var frame in callHierarchy)
                    {
                        frame.Expand();
                    }
                }
            }

            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to expand call hierarchy.", ex);
            logger.LogError(ex, "Failed to expand call hierarchy.");
        }
    }

    [RelayCommand]
    private void CollapseCallHierarchy()
    {
        var action = telemetry.StartAction("CollapseCallHierarchy", ViewName, TelemetryActionType.Click);

        try
        {
            var callHierarchy = IsCallerHierarchyTabSelected ? CallerHierarchy : CalleeHierarchy;

            // With no tree there is nothing to collapse, so the method returns.
            if (callHierarchy == null || callHierarchy.Count == 0)
            {
                return;
            }

            using (dispatcher.DisableProcessing())
            {
                // Only the first root node is passed to Collapse.
                callHierarchy.First().Collapse(true, true);
                telemetry.StopAction(action);
            }
        }
        catch (Exception ex)
        {
            telemetry.StopActionWithError(action, "Failed to collapse call hierarchy.", ex);
            logger.LogError(ex, "Failed to collapse call hierarchy.");
        }
    }

    [RelayCommand]
    private void SelectCallHierarchyTab(int index)
    {
        // Negative indexes are ignored and leave the current tab selected.
        if (index >= 0)
        {
            SelectedTabIndex = index;
            telemetry.AddAction("SelectCallHierarchyTab", ViewName, TelemetryActionType.Click);
        }
    }

    public void Receive(UserSignInMessage message)
    {
        // The handler runs through the dispatcher instead of on the sender's thread, and this
        // method returns without waiting for it.
        dispatcher.FireAndForget(() => OnUserSignIn(message.IsSignedIn));
    }

    private void OnUserSignIn(bool isSignedIn)
    {
        try
        {
            IsSignedIn = isSignedIn;

            if (isSignedIn)
            {
                // Initialization runs on the thread pool and is not awaited; InitializeAsync
                // catches its own errors.
                _ = Task.Run(InitializeAsync);
            }
            else
            {
                // Clearing the profile also clears both call trees through OnProfileChanged.
                Profile = null;
                TopFunctions = null;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to handle user sign-in.");
        }
    }

    /// <summary>
    /// Called by the catch blocks of every load step; it clears the flags but leaves any lists and
    /// selections as they are.
    /// </summary>
    private void StopLoading()
    {
        dispatcher.Invoke(
            () =>
            {
                IsBusy = false;
                IsLoadingEnvironments = false;
                IsLoadingServices = false;
                IsLoadingProfileAnalytics = false;
                IsLoadingProfileTypes = false;
            });
    }
}
