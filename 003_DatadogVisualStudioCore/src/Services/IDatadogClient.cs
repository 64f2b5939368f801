/*
 * Lists the web API reads the extension makes. Instances come from
 * DatadogClientFactory.CreateSecuredClient, which supplies the stored access token and a refresh
 * callback, and they are disposable. Only GetLogsAsync takes a CancellationToken, so the caller
 * cannot cancel the other calls.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// The web API, called with the signed-in user's token.
/// </summary>
public interface IDatadogClient : IDisposable
{
    Task<User> GetUserAsync();

    Task<ServiceDefinition> GetServiceDefinitionAsync(string service);

    Task<IReadOnlyCollection<ServiceDefinition>> GetAllServiceDefinitionsAsync();

    Task<IReadOnlyCollection<ServiceDefinition>> GetServiceDefinitionsAsync(int page, int pageSize);

    Task<Dictionary<string, List<string>>> GetServicesByEnvironmentsAsync();

    Task<IReadOnlyCollection<ProfileType>> GetProfileTypesAsync(string family);

    Task<IReadOnlyCollection<ProfileType>> GetProfileTypesAsync();

    Task<IReadOnlyCollection<string>> GetServicesWithProfilingAsync(string environment, IReadOnlyCollection<string> services, Timeframe timeframe);

    Task<IReadOnlyCollection<ProfileAnalytics>> GetProfileAnalyticsAsync(string service, string environment, Timeframe timeframe);

    /// <summary>
    /// Takes a single service and a MaxProfiles cap. GetProfilesAsync instead takes a collection of
    /// services and a Limit, and returns an array.
    /// </summary>
    Task<Profile> GetProfileAsync(ProfileRequest payload);

    Task<Profile[]> GetProfilesAsync(ProfilesRequest payload);

    Task<HostEnvironment> GetDefaultEnvironmentAsync();

    Task<HostEnvironment> GetEnvironmentAsync(string name);

    Task<IReadOnlyCollection<HostEnvironment>> GetEnvironmentsAsync();

    Task<IReadOnlyCollection<HostGroup>> GetHostGroupsAsync();

    /// <summary>
    /// There are two query shapes: a general insights request and a file-scoped one, each returning
    /// a collection. GetCodeInsightAsync fetches a single insight by id.
    /// </summary>
    Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsAsync(GetCodeInsightsRequest payload);

    Task<IReadOnlyCollection<CodeInsight>> GetFileCodeInsightsAsync(GetFileCodeInsightsRequest payload);

    Task<CodeInsight> GetCodeInsightAsync(string id);

    Task<DefaultRulesets> GetDefaultRulesetsAsync(string language);

    Task<StaticAnalysisRuleset> GetStaticAnalysisRulesetAsync(string name);

    Task<RemoteRepositoriesResponse> GetRemoteRepositoriesAsync(RemoteRepositoriesRequest payload);

    Task<IList<string>> GetSuggestedServicesAsync(GetSuggestedServicesRequest payload);

    Task<LogClustersResponse> GetLogsAsync(LogClustersRequest request, CancellationToken cancellationToken);
}
