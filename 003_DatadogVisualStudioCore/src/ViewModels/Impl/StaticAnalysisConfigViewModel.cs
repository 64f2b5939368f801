/*
 * Loads static analysis configuration through an injected provider and exposes it as bindable
 * properties for a view. LoadConfigurationAsync makes one provider call, copies the returned
 * texts, URLs and path into properties, and derives three presence flags from the raw texts.
 * IsLoading is true only while that call and the copying run.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

/// <summary>
/// ViewModel for the Static Analysis Configuration tab.
/// Orchestrates loading and displaying configuration from local, remote, and effective sources.
/// </summary>
public partial class StaticAnalysisConfigViewModel : ObservableObject, IStaticAnalysisConfigViewModel
{
    private readonly ILogger logger;
    private readonly IStaticAnalysisConfigProvider configProvider;

    /// <summary>
    /// CommunityToolkit.Mvvm generates a public PascalCase property with change notification for
    /// each of these fields, and the code below assigns those generated properties.
    /// </summary>
    [ObservableProperty]
    private string effectiveYaml;

    [ObservableProperty]
    private string localYaml;

    [ObservableProperty]
    private string remoteYaml;

    [ObservableProperty]
    private string repositoryUrl;

    [ObservableProperty]
    private string localConfigFilePath;

    [ObservableProperty]
    private string webAppUrl;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool hasLocalConfig;

    [ObservableProperty]
    private bool hasRemoteConfig;

    [ObservableProperty]
    private bool hasEffectiveConfig;

    public StaticAnalysisConfigViewModel(
        ILogger logger,
        IStaticAnalysisConfigProvider configProvider)
    {
        this.logger = logger;
        this.configProvider = configProvider;
    }

    /// <summary>
    /// Loads all three configuration sources (local, remote, effective) from the active repository.
    /// </summary>
    public async Task LoadConfigurationAsync()
    {
        try
        {
            // This is set inside try so that the finally block clears it whether the load succeeds
            // or throws.
            IsLoading = true;

            // Every displayed value comes from this single awaited call, and any exception it
            // raises goes to the catch block.
            var content = await configProvider.GetConfigDisplayContentAsync();

            // The ?? operator replaces only null, so an empty or whitespace-only text is shown
            // unchanged instead of the placeholder.
            EffectiveYaml = content.EffectiveYaml ?? "# No effective configuration available";
            LocalYaml = content.LocalYaml ?? "# No local configuration found";
            RemoteYaml = content.RemoteYaml ?? "# No remote configuration available";
            RepositoryUrl = content.RepositoryUrl;
            LocalConfigFilePath = content.LocalConfigFilePath;
            WebAppUrl = content.WebAppUrl;

            // The flags test the provider's raw text, not the displayed one: LocalYaml "  " is
            // shown as-is while HasLocalConfig becomes false.
            HasLocalConfig = !string.IsNullOrWhiteSpace(content.LocalYaml);
            HasRemoteConfig = !string.IsNullOrWhiteSpace(content.RemoteYaml);
            HasEffectiveConfig = !string.IsNullOrWhiteSpace(content.EffectiveYaml);

            logger.LogInformation(
                "Configuration loaded successfully for repository: {RepositoryUrl}",
                RepositoryUrl);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to load configuration");

            // Only the three texts are overwritten here; the URLs, path and flags keep any values
            // from an earlier successful load.
            EffectiveYaml = "# Error loading configuration";
            LocalYaml = "# Error loading configuration";
            RemoteYaml = "# Error loading configuration";
        }
        finally
        {
            IsLoading = false;
        }
    }
}
