/*
 * Wraps the Datadog HTTP API for the Visual Studio extension: each public method builds one
 * RestSharp request (path, query parameters, headers or an anonymous JSON body) and hands it to
 * the inherited ExecuteAsync, mostly unwrapping the Data property of the response envelope.
 * Profile types and environments are run through the policy registered as the async cache policy,
 * keyed by a Polly Context string, and a static semaphore serialises profile-type fetches across
 * every client instance. Derived values such as the default environment, per-family profile types
 * and profiling services are computed from those lists. Log clustering is asynchronous on the
 * server: it is started, polled by request id until complete, and stopped if the caller cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Registry;
using RestSharp;

namespace Datadog.VisualStudio.Core.Services.Impl;

using ILogger = Microsoft.Extensions.Logging.ILogger;

public class DatadogClient : DatadogClientBase, IDatadogClient
{
    /// <summary>
    /// Kept on this class as well as passed to the base, so the trace and warning messages below go
    /// to the same logger the base was given.
    /// </summary>
    protected readonly ILogger logger;
    /// <summary>
    /// Site address, used together with OrganizationId to build the cache keys for environments, so
    /// that clients pointed at different sites do not share cached entries.
    /// </summary>
    private readonly string address;

    /// <summary>
    /// This semaphore is used to limit the number of concurrent requests to the profile types endpoint and avoid querying
    /// this endpoint multiple times simultaneously.
    /// See <see cref="GetProfileTypesAsync()"/>.
    /// </summary>
    private static readonly SemaphoreSlim profileTypesConcurrencyLimiter = new(1, 1);

    /// <summary>
    /// Every argument goes to the base constructor, which owns the HTTP client, credential, policy
    /// registry and user agent; this class only keeps its own references to the address and logger.
    /// </summary>
    public DatadogClient(string address, ILogger logger, ICredential credential,
                         IReadOnlyPolicyRegistry<string> policyRegistry,
                         string userAgent)
        : base(address, credential, policyRegistry, userAgent, logger)
    {
        this.logger = logger;
        this.address = address;
    }

    /// <summary>
    /// The organization signed in to. With the address it keys the cached environments, so each
    /// site and organization reads its own.
    /// </summary>
    public string OrganizationId { get; init; }

    /// <summary>
    /// Returns the signed-in user from the Data field of the response envelope; any error handling
    /// is left to ExecuteAsync.
    /// </summary>
    public async Task<User> GetUserAsync()
    {
        var request = new RestRequest("/api/v2/current_user");

        var response = await ExecuteAsync<Response<User>>(request);
        return response.Data;
    }

    /// <summary>
    /// The service name is interpolated into the path as given, so a name containing '/' or '?'
    /// changes the URL that is requested.
    /// </summary>
    public async Task<ServiceDefinition> GetServiceDefinitionAsync(string service)
    {
        var request = new RestRequest($"/api/v2/services/definitions/{service}");

        var response = await ExecuteAsync<Response<ServiceDefinition>>(request);
        return response.Data;
    }

    /// <summary>
    /// Reads every service definition by walking pages until one comes back empty or short. With
    /// 1200 definitions and a page size of 500, pages 0, 1 and 2 return 500, 500 and 200, and the
    /// short third page ends the loop after three requests. With exactly 1000, the first two pages
    /// are full, so a third request returns nothing before the loop stops.
    /// </summary>
    public async Task<IReadOnlyCollection<ServiceDefinition>> GetAllServiceDefinitionsAsync()
    {
        var page = 0;
        var pageSize = 500;

        var serviceDefinitions = new List<ServiceDefinition>();

        while (true)
        {
            var definitions = await GetServiceDefinitionsAsync(page, pageSize);

            if (definitions.IsNullOrEmpty())
            {
                break;
            }

            serviceDefinitions.AddRange(definitions);

            // A page smaller than pageSize must be the last one, which saves a final request that
            // would come back empty.
            if (definitions.Count < pageSize)
            {
                break;
            }
            page++;
        }

        return serviceDefinitions;
    }

    /// <summary>
    /// Page numbers are zero-based here because GetAllServiceDefinitionsAsync starts at 0; the
    /// bracketed names are sent exactly as written.
    /// </summary>
    public async Task<IReadOnlyCollection<ServiceDefinition>> GetServiceDefinitionsAsync(int page, int pageSize)
    {
        var request = new RestRequest("/api/v2/services/definitions")
            .AddParameter("page[number]", page)
            .AddParameter("page[size]", pageSize);
        var response = await ExecuteAsync<Response<IReadOnlyCollection<ServiceDefinition>>>(request);
        return response.Data;
    }

    /// <summary>
    /// Asks for the services seen in each environment over the last 30 days, counted back from the
    /// local clock, with both ends sent as Unix seconds. The response is deserialised straight into
    /// a map from environment to service names, without the Data envelope that the other calls
    /// unwrap.
    /// </summary>
    public async Task<Dictionary<string, List<string>>> GetServicesByEnvironmentsAsync()
    {
        var now = DateTime.Now;
        var oneMonthAgo = now - TimeSpan.FromDays(30);

        var request = new RestRequest("/trace/api/services_by_env")
                     .AddParameter("from", oneMonthAgo.ToUnixTimeSeconds())
                     .AddParameter("to", now.ToUnixTimeSeconds());

        return await ExecuteAsync<Dictionary<string, List<string>>>(request);
    }

    /// <summary>
    /// Filters the full profile-type list down to the types whose Families contain the given
    /// family, using an exact, case-sensitive comparison. A type with no attributes or no families
    /// is dropped because the null-conditional chain yields null, not true. The filtered list goes
    /// through the cache policy under its own per-family key, and the unfiltered fetch inside it is
    /// separately guarded and cached.
    /// </summary>
    public async Task<IReadOnlyCollection<ProfileType>> GetProfileTypesAsync(string family)
    {
        return await policyRegistry.Get<IAsyncPolicy>(PolicyNames.AsyncCachePolicy)
                                   .ExecuteAsync(async _ =>
                                                     (await GetProfileTypesAsync())
                                                    .Where(profileType =>
                                                               profileType.Attributes
                                                                  ?.Families
                                                                  ?.Any(f => f ==
                                                                            family) == true)
                                                    .ToList(),
                                                 new Context($"profile-type-{family}"));
    }

    /// <summary>
    /// Fetches every profile type while holding the static semaphore. Because the semaphore is
    /// shared by all instances, only one caller at a time can reach the cache policy and endpoint,
    /// and later callers wait for the first to finish instead of sending duplicate requests at the
    /// same moment.
    /// </summary>
    public async Task<IReadOnlyCollection<ProfileType>> GetProfileTypesAsync()
    {
        await profileTypesConcurrencyLimiter.WaitAsync();

        try
        {
            return await policyRegistry
                        .Get<IAsyncPolicy>(PolicyNames.AsyncCachePolicy)
                        .ExecuteAsync(async _ =>
                                      {
                                          logger.LogTrace("Getting profile types...");
                                          var request = new RestRequest("/api/ui/ide/profiles/types");

                                          var response =
                                              await ExecuteAsync<Response<IReadOnlyCollection<ProfileType>>>(request);
                                          logger.LogTrace($"Found {response.Data?.Count} profile types.");

                                          return response.Data;
                                      }, new Context("profile-types"));
        }
        finally
        {
            // Released in finally, so a failed request or a policy exception cannot leave the
            // semaphore held and block every later call.
            profileTypesConcurrencyLimiter.Release();
        }
    }

    /// <summary>
    /// Lists the services in an environment that have profiling data in the timeframe. An empty
    /// environment string is rejected as well as null. With environment "prod" and services a and
    /// b, the query is env:prod service:("a" OR "b"); a null or empty service list leaves only the
    /// env filter. Times use the sortable "s" format with a literal Z appended, so Start and End
    /// are taken as UTC without any conversion.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetServicesWithProfilingAsync(string environment, IReadOnlyCollection<string> services,
                                                                                 Timeframe timeframe)
    {
        if (string.IsNullOrEmpty(environment))
        {
            throw new ArgumentNullException(nameof(environment));
        }

        if (timeframe is null)
        {
            throw new ArgumentNullException(nameof(timeframe));
        }

        var query = new StringBuilder();
        query.AppendFormat("env:{0}", environment);

        // services?.Count > 0 is false for both null and empty, because a lifted comparison with
        // null is false.
        if (services?.Count > 0)
        {
            query.Append(" service:(");
            query.Append(string.Join(" OR ", services.Select(s =>
            {
                const string quote = "\"";
                return $"{quote}{s}{quote}";
            })));

            query.Append(")");
        }

        var payload = new
        {
            group_by = new[]
            {
                "service"
            },
            search = new
            {
                query = query.ToString(),
                timeframe = new
                {
                    from = $"{timeframe.Start:s}Z",
                    to = $"{timeframe.End:s}Z",
                },
            },
        };

        var request = new RestRequest("/api/ui/ide/profiles/analytics", Method.Post)
           .AddJsonBody(payload);
        var response = await ExecuteAsync<Response<IReadOnlyCollection<ProfileAnalytics>>>(request);
        // Results are grouped by service, so each row's Keys.Service is taken, then deduplicated
        // and sorted with the default string comparer. A row without attributes or keys
        // contributes null, and a response with no Data returns null instead of an empty list.
        return response.Data
                  ?.Select(profile => profile.Attributes?.Keys?.Service)
                  .Distinct()
                  .OrderBy(k => k)
                  .ToList();
    }

    /// <summary>
    /// Returns analytics rows grouped by profile family and version. A null or empty service widens
    /// the query to the whole environment; otherwise the service term comes first, unquoted.
    /// </summary>
    public async Task<IReadOnlyCollection<ProfileAnalytics>> GetProfileAnalyticsAsync(string service,
        string environment,
        Timeframe timeframe)
    {
        if (string.IsNullOrEmpty(environment))
        {
            throw new ArgumentNullException(nameof(environment));
        }

        if (timeframe is null)
        {
            throw new ArgumentNullException(nameof(timeframe));
        }

        var payload = new
        {
            group_by = new[]
            {
                "family", "version"
            },
            search = new
            {
                query = string.IsNullOrEmpty(service) ? $"env:{environment}" : $"service:{service} env:{environment}",
                timeframe = new
                {
                    from = $"{timeframe.Start:s}Z",
                    to = $"{timeframe.End:s}Z",
                },
            },
        };

        var request =
            new RestRequest("/api/ui/ide/profiles/analytics", Method.Post).AddJsonBody(payload);
        var response =
            await ExecuteAsync<Response<IReadOnlyCollection<ProfileAnalytics>>>(request);
        return response.Data;
    }

    /// <summary>
    /// Requests one flame graph for a single service, environment and profile type, capped at
    /// MaxProfiles. After deserialising, the request's service, environment, type id and time range
    /// are written onto the profile, replacing whatever the response held, so callers can tell
    /// which request each result answers.
    /// </summary>
    public async Task<Profile> GetProfileAsync(ProfileRequest payload)
    {
        if (payload == null)
        {
            throw new ArgumentNullException(nameof(payload));
        }

        var request = new RestRequest("/api/ui/ide/profiles/flamegraph", Method.Post).AddJsonBody(new
                                                                                                  {
                                                                                                      max_profiles =
                                                                                                          payload
                                                                                                            .MaxProfiles,
                                                                                                      profile_type =
                                                                                                          payload
                                                                                                             .ProfileTypeId,
                                                                                                      search = new
                                                                                                               {
                                                                                                                   timeframe =
                                                                                                                       new
                                                                                                                       {
                                                                                                                           to =
                                                                                                                               $"{payload.To:s}Z",
                                                                                                                           from =
                                                                                                                               $"{payload.From:s}Z",
                                                                                                                       },
                                                                                                                   query =
                                                                                                                       $"service:{payload.Service} env:{payload.Environment}",
                                                                                                               },
                                                                                                  });

        var profile = await ExecuteAsync<Profile>(request);

        if (profile != null)
        {
            profile.To = payload.To;
            profile.From = payload.From;
            profile.Service = payload.Service;
            profile.Environment = payload.Environment;
            profile.ProfileTypeId = payload.ProfileTypeId;
        }

        return profile;
    }

    /// <summary>
    /// Not async on purpose: a null payload throws on the spot instead of coming back as a faulted
    /// task. Limit in ProfilesRequest becomes MaxProfiles in each single-service request.
    /// </summary>
    public Task<Profile[]> GetProfilesAsync(ProfilesRequest payload)
    {
        if (payload == null)
        {
            throw new ArgumentNullException(nameof(payload));
        }

        // One flame-graph request per service, all started at once. Task.WhenAll returns the
        // profiles in the same order as Services. No services give an empty result.
        var tasks = payload.Services?.Select(svc => GetProfileAsync(
                                                  new ProfileRequest(payload.ProfileTypeId, svc, payload.Environment,
                                                                     payload.Limit, payload.From, payload.To)))
                    ?? Enumerable.Empty<Task<Profile>>();

        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// Picks the environment flagged IsDefault, otherwise the first in the list, otherwise null.
    /// The result is cached under its own key for this address and organization, separately from
    /// the list that GetEnvironmentsAsync caches.
    /// </summary>
    public async Task<HostEnvironment> GetDefaultEnvironmentAsync()
    {
        return await policyRegistry.Get<IAsyncPolicy>(PolicyNames.AsyncCachePolicy)
                                   .ExecuteAsync(async _ =>
                                                 {
                                                     var environments = await GetEnvironmentsAsync();
                                                     return environments?.FirstOrDefault(e => e.IsDefault)
                                                         ?? environments?.FirstOrDefault();
                                                 }, new Context($"default-environment:{address}:{OrganizationId}"));
    }

    /// <summary>
    /// Matches Name exactly and case-sensitively against the trimmed environment names. If there is
    /// no match, EnvironmentNotFoundException is thrown instead of returning null.
    /// </summary>
    public async Task<HostEnvironment> GetEnvironmentAsync(string name) =>
        (await GetEnvironmentsAsync())
       .FirstOrDefault(env => env.Name == name) ?? throw new EnvironmentNotFoundException(name);

    /// <summary>
    /// Builds the environment list from the APM host groups. Only the group named "env" is used,
    /// and only its hosts that have both a slug and a name are kept. A host is the default when its
    /// slug equals the group's Default. The list is cached under a key made from the address and
    /// OrganizationId.
    /// </summary>
    public async Task<IReadOnlyCollection<HostEnvironment>> GetEnvironmentsAsync() =>
        await policyRegistry.Get<IAsyncPolicy>(PolicyNames.AsyncCachePolicy)
                            .ExecuteAsync(async _ =>
                                          {
                                              logger.LogTrace("Getting environments...");

                                              var request = new RestRequest("/api/ui/apm/host_groups");
                                              var response =
                                                  await ExecuteAsync<Response<HostsGroups>>(request);
                                              var hostGroups = response.Data?.Attributes?.HostGroups;
                                              var envHostGroup =
                                                  hostGroups?.FirstOrDefault(group => group.Name == "env");
                                              // Names longer than four characters lose their first
                                              // four, so "env:prod" becomes "prod", while a name
                                              // of four characters or fewer is kept whole. If the
                                              // env group or its hosts are missing, environments
                                              // is null.
                                              var environments = envHostGroup?.Hosts?.Where(host => !string.IsNullOrEmpty(host.Slug) && !string.IsNullOrEmpty(host.Name)).Select(host => new HostEnvironment(
                                                      host.Name.Length > 4 ? host.Name.Substring(4) : host.Name, host.Slug,
                                                      host.Slug ==
                                                      envHostGroup.Default)).ToList();

                                              // Both a null and an empty list only log a warning;
                                              // the null or empty value is still returned and
                                              // cached, so callers must handle it.
                                              if (environments.IsNullOrEmpty())
                                              {
                                                  logger.LogWarning("No environments found.");
                                              }
                                              else
                                              {
                                                  logger.LogTrace($"Found {environments.Count} environments.");
                                              }

                                              return environments;
                                          }, new Context($"environments:{address}:{OrganizationId}"));

    /// <summary>
    /// Same endpoint as GetEnvironmentsAsync, but not cached and returned raw, so every host group
    /// is included, not just env.
    /// </summary>
    public async Task<IReadOnlyCollection<HostGroup>> GetHostGroupsAsync()
    {
        var request = new RestRequest("/api/ui/apm/host_groups");

        var response = await ExecuteAsync<Response<HostsGroups>>(request);
        return response.Data?.Attributes?.HostGroups;
    }

    /// <summary>
    /// Searches code-insight annotations for a set of services and repositories within a time
    /// range. Every call on this endpoint family sends the ucap-version 2 header, and the body
    /// nests an id, a type string and attributes under data.
    /// </summary>
    public async Task<IReadOnlyCollection<CodeInsight>> GetCodeInsightsAsync(GetCodeInsightsRequest payload)
    {
        var request = new RestRequest("/api/v2/ucap/annotations/search", Method.Post)
                     .AddHeader("ucap-version", "2")
                     .AddJsonBody(new
                                  {
                                      data = new
                                      {
                                          id       = payload.Id,
                                          type     = "annotation_search",
                                          attributes = new
                                          {
                                              search = new
                                              {
                                                  time_range = new
                                                  {
                                                      from = $"{payload.From:s}Z",
                                                      to   = $"{payload.To:s}Z",
                                                  },
                                              },
                                              services     = payload.Services,
                                              repositories = payload.Repositories,
                                          },
                                      },
                                  });

        var response = await ExecuteAsync<Response<List<CodeInsight>>>(request);
        return response.Data;
    }

    /// <summary>
    /// File-scoped variant of the annotation search: it adds the file name and a single repository
    /// to the attributes and uses its own type string and endpoint.
    /// </summary>
    public async Task<IReadOnlyCollection<CodeInsight>> GetFileCodeInsightsAsync(GetFileCodeInsightsRequest payload)
    {
        var request = new RestRequest("/api/v2/ucap/annotations/search-by-file", Method.Post)
                     .AddHeader("ucap-version", "2")
                     .AddJsonBody(new
                                  {
                                      data = new
                                      {
                                          id       = payload.Id,
                                          type     = "annotation_search_by_file",
                                          attributes = new
                                          {
                                              file_name    = payload.FileName,
                                              repository   = payload.Repository,
                                              search = new
                                              {
                                                  time_range = new
                                                  {
                                                      from = $"{payload.From:s}Z",
                                                      to   = $"{payload.To:s}Z",
                                                  },
                                              },
                                              services     = payload.Services,
                                          },
                                      },
                                  });

        var response = await ExecuteAsync<Response<List<CodeInsight>>>(request);
        return response.Data;
    }

    /// <summary>
    /// Fetches one annotation by id; the id is placed into the path as is.
    /// </summary>
    public async Task<CodeInsight> GetCodeInsightAsync(string id)
    {
        var request = new RestRequest($"/api/v2/ucap/annotations/{id}")
                     .AddHeader("ucap-version", "2");

        var response = await ExecuteAsync<Response<CodeInsight>>(request);
        return response.Data;
    }

    /// <summary>
    /// The language value becomes a path segment, so it must already be in the form the endpoint
    /// expects.
    /// </summary>
    public async Task<DefaultRulesets> GetDefaultRulesetsAsync(string language)
    {
        var response = await ExecuteAsync<Response<DefaultRulesets>>(new RestRequest($"/api/v2/static-analysis/default-rulesets/{language}"));
        return response.Data;
    }

    public async Task<StaticAnalysisRuleset> GetStaticAnalysisRulesetAsync(string name)
    {
        var response = await ExecuteAsync<Response<StaticAnalysisRuleset>>(new RestRequest($"/api/v2/static-analysis/rulesets/{name}"));
        return response.Data;
    }

    /// <summary>
    /// The payload object is serialised as the JSON body as is, with no reshaping, unlike the
    /// anonymous bodies above.
    /// </summary>
    public async Task<RemoteRepositoriesResponse> GetRemoteRepositoriesAsync(
        RemoteRepositoriesRequest payload
    )
    {
        var request = new RestRequest(
                "/api/v2/source-code-integration/repo-ids/search",
                Method.Post
            )
           .AddJsonBody(payload);

        var response = await ExecuteAsync<Response<RemoteRepositoriesResponse>>(request);
        return response.Data;
    }

    public async Task<IList<string>> GetSuggestedServicesAsync(
        GetSuggestedServicesRequest payload
    )
    {
        var request = new RestRequest("/api/v2/ide/services/search", Method.Post)
           .AddJsonBody(payload);

        // Passes false as ExecuteAsync's second argument, where the log calls below pass true. The
        // service list comes from Data.Attributes and is null if either level is missing.
        var response = await ExecuteAsync<Response<SuggestedServicesResponse>>(request, false);
        return response.Data?.Attributes?.Services;
    }

    /// <summary>
    /// Starts a log-clustering query and polls it with the request id from the latest response
    /// until IsCompleted reports done, returning that final response. Cancellation during the start
    /// call propagates with nothing to stop, since no request id exists yet.
    /// </summary>
    public async Task<LogClustersResponse> GetLogsAsync(LogClustersRequest request, CancellationToken cancellationToken)
    {
        const string queryType = "logs";
        var response = await StartLogsQueryAsync(request, queryType, cancellationToken);

        while (!response.IsCompleted())
        {
            try
            {
                // Each poll replaces response, so the next poll and any stop request use the
                // newest request id.
                response = await GetLogsQueryAsync(response.RequestId, queryType, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    // The caller's token is already cancelled, so the stop request goes without it.
                    await StopLogsQueryAsync(response.RequestId, queryType, CancellationToken.None);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed to stop logs query.");
                }

                // A bare throw rethrows the original cancellation with its stack trace. A failure
                // to stop is only logged, so it cannot hide the cancellation from the caller.
                throw;
            }
        }

        return response;
    }

    /// <summary>
    /// Posts a new clustering job. The query type goes in the query string, and the options, the
    /// search text and a UTC time window in "s" format with a Z suffix go in the body. The empty
    /// searchContext and search options are serialised as {}.
    /// </summary>
    private Task<LogClustersResponse> StartLogsQueryAsync(LogClustersRequest payload, string queryType, CancellationToken cancellationToken)
    {
        var request = new RestRequest("/api/v2/logs-analytics/cluster", Method.Post);
        request.AddHeader("Content-Type", "application/json");
        request.AddQueryParameter("type", queryType);

        var json = new
        {
            source = "visual-studio",
            options = new
            {
                sampleLimit = payload.SampleLimit,
                eventLimit = payload.EventLimit,
                numTimeBuckets = payload.NumTimeBuckets,
                computeGrokParser = payload.ComputeGrokParser,
                ignoreDocumentsWithEmptyText = payload.IgnoreDocumentsWithEmptyText,
                indexes = payload.Indexes,
                clusteringFieldPaths = payload.ClusteringFieldPaths,
                includeWildcardSummaries = payload.IncludeWildcardSummaries
            },
            searchContext = new { },
            search = new
            {
                query = payload.Search,
                options = new { }
            },
            timestamp = new
            {
                from = $"{payload.From:s}Z",
                to = $"{payload.To:s}Z",
            }
        };
        request.AddJsonBody(json);

        return ExecuteAsync<LogClustersResponse>(request, true, cancellationToken: cancellationToken);
    }

    private Task<LogClustersResponse> GetLogsQueryAsync(string requestId, string queryType, CancellationToken cancellationToken)
    {
        // For a GET request, RestSharp sends a plain AddParameter value as a query-string
        // parameter, so this matches the type value sent to the start call.
        var request = new RestRequest($"/api/v2/logs-analytics/cluster/{requestId}");
        request.AddParameter("type", queryType);

        return ExecuteAsync<LogClustersResponse>(request, true, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Cancels a running clustering job by request id with a DELETE. GetLogsAsync calls it with
    /// CancellationToken.None so that the request can still be sent after the caller's token has
    /// fired.
    /// </summary>
    private Task StopLogsQueryAsync(string requestId, string queryType, CancellationToken cancellationToken)
    {
        var request = new RestRequest($"/api/v2/logs-analytics/cluster/{requestId}", Method.Delete);
        request.AddParameter("type", queryType);

        return ExecuteAsync(request, true, cancellationToken: cancellationToken);
    }
}
