/*
 * Builds the list of services a user can pick from in the add-service view and adds the chosen one
 * to the solution. LoadAsync refuses overlapping loads through IsBusy, then LoadServicesAsync
 * collects git push URLs from the active repositories and asks a secured Datadog client for three
 * things: services suggested for those repositories, APM services per environment, and service
 * definitions. All names are merged into sets, so each service appears once, flagged as suggested
 * or not. Each source logs and swallows its own failure and contributes an empty list, so one
 * failing source does not hide the others. AddService is enabled by the solution manager's
 * CanAddService and closes the view through CloseView once the add succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class LinkedServicesViewModel : ObservableObject
{
    /// <summary>
    /// Tags every telemetry action raised from this view.
    /// </summary>
    private const string ViewName = "AddService";

    private readonly IGitService git;
    private readonly ILogger logger;
    private readonly ITelemetryClient telemetry;
    private readonly IDialogService dialogService;
    private readonly ISolutionManager serviceManager;
    private readonly IDatadogClientFactory datadogClientFactory;

    [ObservableProperty]
    private string filter;

    /// <summary>
    /// Changes also raise notification for IsNotBusy, so bindings to either property refresh
    /// together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool isBusy;

    [ObservableProperty]
    private ObservableCollection<ServiceDefinition> serviceDefinitions;

    /// <summary>
    /// Each selection change re-queries AddServiceCommand's CanExecute, although the command acts
    /// on the name passed as its parameter.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AddServiceCommand))]
    private ServiceDefinition selectedServiceDefinition;

    public LinkedServicesViewModel(ILogger logger, ITelemetryClient telemetry, IDialogService dialogService, IDatadogClientFactory datadogClientFactory, ISolutionManager solutionManager, IGitService git)
    {
        this.git = git;
        this.logger = logger;
        this.telemetry = telemetry;
        this.dialogService = dialogService;
        serviceManager = solutionManager;
        this.datadogClientFactory = datadogClientFactory;
        // Created once here; later loads clear and refill this same instance.
        ServiceDefinitions = new ObservableCollection<ServiceDefinition>();
    }

    /// <summary>
    /// Set by the hosting view and invoked only after a successful add; when unset, nothing
    /// happens.
    /// </summary>
    public Action CloseView { get; set; }

    public bool IsNotBusy => !IsBusy;

    public async Task LoadAsync()
    {
        // A call made while a load is running returns at once instead of queueing a second load.
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        // Started before any work and closed on either path below, as a plain stop or as a stop
        // with the error.
        var action = telemetry.StartAction("LoadServices", ViewName, TelemetryActionType.Click, null);
        try
        {
            await LoadServicesAsync();
            telemetry.StopAction(action);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to load services.");
            telemetry.StopActionWithError(action, "Failed to load services.", ex, null);
            // Only failures the helpers do not catch themselves end up here, such as creating the
            // client.
            dialogService.ShowError("An error occurred while loading services. Please try again.");
        }
        finally
        {
            // Reset in finally so that a failed load can be retried.
            IsBusy = false;
        }
    }

    private async Task LoadServicesAsync()
    {
        logger.LogInformation("Loading services...");
        // A second load, such as a refresh, replaces the entries instead of repeating them.
        ServiceDefinitions.Clear();
        // Sets remove duplicates: a service named "api" that is reported in two environments and
        // also has a definition yields a single entry.
        var services = new HashSet<string>();
        var suggestedServices = new HashSet<string>();

        var remoteRepositories = GetRemoteRepositories();

        var client = datadogClientFactory.CreateSecuredClient();
        try
        {
            // The suggestion lookup is skipped when the solution has no remote URLs.
            if (remoteRepositories?.Count > 0)
            {
                var suggested = await GetSuggestedServicesAsync(client, remoteRepositories);
                suggestedServices.UnionWith(suggested);
            }

            var apmServices = await GetServicesAsync(client);
            services.UnionWith(apmServices);

            // This call has its own catch so that a failure here still lets the APM and suggested
            // names already gathered be shown.
            try
            {
                var serviceData = await client.GetAllServiceDefinitionsAsync();
                foreach (var service in serviceData)
                {
                    if (!string.IsNullOrEmpty(service.Attributes?.Schema?.Name))
                    {
                        services.Add(service.Attributes.Schema.Name);
                        // Suggestions come from two sources: the suggestion query above and
                        // definitions whose repository matches one of the solution's remotes.
                        if (service.HasMatchingRemoteRepository(remoteRepositories))
                        {
                            suggestedServices.Add(service.Attributes.Schema.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get services.");
            }

            PopulateServiceList(services, suggestedServices);
        }
        finally
        {
            // The client is disposed even when a step throws; the exception still reaches
            // LoadAsync.
            client?.Dispose();
        }
    }

    private void PopulateServiceList(HashSet<string> services, HashSet<string> suggestedServices)
    {
        foreach (var service in services)
        {
            // The suggested flag is taken from set membership; entries are added in set
            // enumeration order and are not sorted here.
            var serviceDef = new ServiceDefinition(service, suggestedServices.Contains(service));
            ServiceDefinitions.Add(serviceDef);
        }
    }

    private async Task<IList<string>> GetServicesAsync(IDatadogClient client)
    {
        try
        {
            logger.LogInformation("Getting APM services...");
            var environments = await client.GetServicesByEnvironmentsAsync();
            if (environments?.Count > 0)
            {
                // Flattens the per-environment lists, treating a null list as empty; duplicates
                // across environments are kept here and removed by the caller's set.
                var services = environments.SelectMany(env => env.Value ?? new List<string>()).ToList();
                logger.LogInformation("Found '{count}' APM services.", services.Count);
                return services;
            }

            logger.LogInformation("No APM services found.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get APM services.");
        }

        return new List<string>();
    }

    private async Task<IList<string>> GetSuggestedServicesAsync(IDatadogClient client, IList<string> remotes)
    {
        try
        {
            logger.LogInformation("Getting suggested services...");
            var repositories = await client.GetRemoteRepositoriesAsync(new RemoteRepositoriesRequest(remotes));
            // Push URLs are first resolved to Datadog repository IDs; only those IDs are used for
            // the suggestion query.
            var remoteRepositories = repositories.Attributes?.Repositories?.ConvertAll(repo => repo.Id);
            if (remoteRepositories?.Count > 0)
            {
                logger.LogInformation("Found '{count}' remote repositories.", remoteRepositories.Count);
                // The window covers the last 30 days up to now, in UTC.
                var suggestedRequest = new GetSuggestedServicesRequest(DateTime.UtcNow.AddDays(-30), DateTime.UtcNow, remoteRepositories);
                var suggestedServices = await client.GetSuggestedServicesAsync(suggestedRequest);
                logger.LogInformation("Found '{count}' suggested services.", suggestedServices.Count);
                return suggestedServices;
            }

            // Reached when none of the URLs resolved to a repository ID.
            logger.LogWarning("Remote repository ID not found.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get suggested services.");
        }

        return new List<string>();
    }

    private List<string> GetRemoteRepositories()
    {
        try
        {
            logger.LogInformation("Getting remote repositories from solution...");
            // Takes the push URL of every remote of each active repository; repositories with no
            // remotes are skipped.
            var remotes = git.GetActiveRepositoriesMetadata()?
                                  .Where(repo => repo.Remotes?.Count > 0)
                                  .SelectMany(repo => repo.Remotes)
                                  .Select(remote => remote.PushURL)
                                  .ToList();

            logger.LogInformation("Found '{count}' remote repositories in solution.", remotes.Count);
            return remotes;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get remote repositories.");
        }

        return new List<string>();
    }

    /// <summary>
    /// The check is delegated entirely to the solution manager, using the name passed as the
    /// command parameter.
    /// </summary>
    private bool CanAddService(string name) => serviceManager.CanAddService(name);

    [RelayCommand(CanExecute = nameof(CanAddService))]
    private void AddService(string name)
    {
        try
        {
            // Recorded before the add, so an attempt is logged even when the add fails.
            telemetry.AddAction("Add Service", ViewName, TelemetryActionType.Click, null);
            serviceManager.AddService(name);
            // The view closes only when the add succeeds; on failure an error is shown and the
            // view stays open.
            CloseView?.Invoke();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to add service.");
            dialogService.ShowError("An error occurred while adding service. Please try again.");
        }
    }
}
