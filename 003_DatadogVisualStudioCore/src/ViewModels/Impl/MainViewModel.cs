/*
 * Keeps a bindable list of service definitions in step with sign-in and solution state, and
 * exposes commands to sign in, add or remove a service, navigate to a service and show its
 * profiles. The constructor copies its flags from the session and builds the list once. After
 * that, messenger notifications update the flags and the list through the dispatcher. The list
 * holds the session's services only while the user is signed in and a solution is open. Added or
 * removed services change single entries without rebuilding the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Services;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class MainViewModel : ObservableRecipient, IMainViewModel,
    IRecipient<SolutionChangedMessage>,
    IRecipient<UserSignInMessage>,
    IRecipient<PackageInitializedMessage>,
    IRecipient<ServiceAddedMessage>,
    IRecipient<ServiceRemovedMessage>
{
    private readonly ObservableCollection<ServiceDefinitionViewModel> serviceDefinitions = [];

    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly IDispatcher dispatcher;
    private readonly ISessionContext session;
    private readonly IDialogService dialogService;
    private readonly IVisualStudioService visualStudio;

    [ObservableProperty]
    private string filter;

    [ObservableProperty]
    private bool isSolutionOpen;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(NavigateToServiceCommand))]
    [NotifyCanExecuteChangedFor(nameof(ProfileCommand))]
    private ServiceDefinitionViewModel? selectedServiceDefinition;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    private bool isBusy;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    private bool isSignedIn;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
    private bool isInitializing;

    public MainViewModel(
        ILogger logger,
        INavigator navigator,
        IDispatcher dispatcher,
        ISessionContext session,
        IDialogService dialogService,
        IVisualStudioService visualStudio)
    {
        this.logger = logger;
        this.session = session;
        this.navigator = navigator;
        this.dispatcher = dispatcher;
        this.visualStudio = visualStudio;
        this.dialogService = dialogService;
        // Activating the recipient registers it with the messenger, so the Receive handlers below
        // get their messages; without this line none would run.
        IsActive = true;
        IsSignedIn = session.IsSignedIn;
        IsInitializing = session.IsInitializing;
        IsSolutionOpen = session.IsSolutionOpen;
        // Must follow the flag assignments above, because the rebuild reads IsSignedIn and
        // IsSolutionOpen.
        UpdateServiceDefinitions();
    }

    public ObservableCollection<ServiceDefinitionViewModel> ServiceDefinitions => serviceDefinitions;

    /// <summary>
    /// Sign-in is offered only when no work is running, nobody is signed in and the package has
    /// finished initializing. Each of these three properties refreshes SignInCommand when it
    /// changes.
    /// </summary>
    private bool CanSignIn() { return !IsBusy && !IsSignedIn && !IsInitializing; }

    private bool CanProfile() { return SelectedServiceDefinition is not null; }

    /// <summary>
    /// A selected entry with a null or empty name disables navigation, while Profile only needs
    /// some entry to be selected.
    /// </summary>
    private bool CanNavigateToService() { return !String.IsNullOrEmpty(SelectedServiceDefinition?.Name); }

    [RelayCommand(CanExecute = nameof(CanSignIn))]
    private void SignIn() { Messenger.Send<SignInRequestMessage>(); }

    [RelayCommand]
    private Task AddServiceAsync() => visualStudio.ExecuteCommandAsync(VisualStudioCommands.AddService);

    [RelayCommand]
    private Task RemoveServiceAsync() => visualStudio.ExecuteCommandAsync(VisualStudioCommands.RemoveService);

    [RelayCommand(CanExecute = nameof(CanNavigateToService))]
    private void NavigateToService() { navigator.TryNavigateToService(SelectedServiceDefinition?.Name); }

    [RelayCommand(CanExecute = nameof(CanProfile))]
    private void Profile() { Messenger.Send(new ShowProfilesMessage(SelectedServiceDefinition!.Name)); }

    public void Receive(PackageInitializedMessage message)
    {
        // Clearing the flag on the dispatcher also refreshes SignInCommand there.
        dispatcher.FireAndForget(() => IsInitializing = false);
    }

    public void Receive(UserSignInMessage message)
    {
        dispatcher.FireAndForget(() =>
        {
            IsSignedIn = message.IsSignedIn;
            UpdateServiceDefinitions();
        });
    }

    public void Receive(SolutionChangedMessage message)
    {
        dispatcher.FireAndForget(() =>
        {
            IsSolutionOpen = message.IsSolutionOpen;
            UpdateServiceDefinitions();
        });
    }

    /// <summary>
    /// A null message or an empty service name is ignored. A name already in the list gets a second
    /// entry.
    /// </summary>
    public void Receive(ServiceAddedMessage? message)
    {
        if (string.IsNullOrEmpty(message?.Service))
        {
            return;
        }

        var vm = new ServiceDefinitionViewModel(message.Service);
        dispatcher.Invoke(() => ServiceDefinitions.Add(vm));
    }

    public void Receive(ServiceRemovedMessage message)
    {
        // Only the first entry with a matching name is removed. The lookup and the removal both
        // go through the dispatcher, so they cannot race a rebuild of the list.
        dispatcher.Invoke(() =>
        {
            var vm = ServiceDefinitions.FirstOrDefault(x => x.Name == message.Service);
            if (vm is null)
            {
                return;
            }

            ServiceDefinitions.Remove(vm);
        });
    }

    private void UpdateServiceDefinitions()
    {
        // Clearing first means the list is empty whenever either flag is false; for example,
        // signing out empties it, and opening a solution while signed in rebuilds it.
        ServiceDefinitions.Clear();

        if (IsSignedIn && IsSolutionOpen)
        {
            // Wraps each session service in its own view model, keeping the session's order.
            var vms = session.Services.ConvertAll(service => new ServiceDefinitionViewModel(service));
            foreach (var vm in vms)
            {
                ServiceDefinitions.Add(vm);
            }
        }
    }
}
