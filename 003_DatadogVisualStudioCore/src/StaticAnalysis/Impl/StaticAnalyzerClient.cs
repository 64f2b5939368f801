/*
 * Talks to the local static analyzer over HTTP through one cached RestSharp client, and reads
 * rulesets from the web API through a secured client that each call creates and disposes. Every
 * local call goes through the untyped SendAsync, which sends GET when there is no body and a JSON
 * POST otherwise, and turns any unsuccessful answer into a StaticAnalyzerException. Typed calls
 * deserialize the answer with web JSON defaults, which use camelCase names and match property
 * names case-insensitively. The cached client is rebuilt whenever Port differs from the port it
 * was built for.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using RestSharp;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl;

/// <summary>
/// Calls the static analyzer on 127.0.0.1 (GET /ping, POST /shutdown, /analyze, /rulesets, /can-onboard,
/// /add-rulesets, /suppress-rule; configurations travel base64 encoded) and reads default rulesets and
/// rulesets from the web API. An answer other than success throws a <see cref="StaticAnalyzerException"/>.
/// </summary>
public class StaticAnalyzerClient : IStaticAnalyzerClient, IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IDatadogClientFactory clientFactory;
    private RestClient client;
    private int? clientPort;

    public StaticAnalyzerClient(IDatadogClientFactory clientFactory)
    {
        this.clientFactory = clientFactory;
    }

    public int? Port { get; set; }

    public Task PingAsync() => SendAsync("/ping", null, CancellationToken.None);

    /// <summary>
    /// The empty object makes this a POST with a "{}" body; passing null would turn it into a GET.
    /// </summary>
    public Task ShutdownAsync() => SendAsync("/shutdown", new { }, CancellationToken.None);

    public async Task<bool> IsServerAvailableAsync()
    {
        try
        {
            await PingAsync();
            return true;
        }
        catch (StaticAnalyzerException)
        {
            // Only an analyzer failure maps to false; any other exception reaches the caller.
            return false;
        }
    }

    public Task<StaticAnalysisResponse> AnalyzeAsync(StaticAnalysisRequest request, CancellationToken cancellationToken) =>
        SendAsync<StaticAnalysisResponse>("/analyze", request, cancellationToken);

    public Task<IList<string>> GetRulesetsAsync(string configuration) =>
        SendAsync<IList<string>>("/rulesets", new { configuration }, CancellationToken.None);

    public async Task<IList<string>> GetDefaultRulesetsAsync(string language)
    {
        using var api = clientFactory.CreateSecuredClient();
        // A reply without Attributes yields an empty list instead of null.
        return (await api.GetDefaultRulesetsAsync(language)).Attributes?.Rulesets ?? new List<string>();
    }

    public async Task<StaticAnalysisRuleset> GetRulesetAsync(string ruleset)
    {
        using var api = clientFactory.CreateSecuredClient();
        return await api.GetStaticAnalysisRulesetAsync(ruleset);
    }

    public Task<bool> CanOnboardAsync(string configuration) =>
        SendAsync<bool>("/can-onboard", new { configuration }, CancellationToken.None);

    /// <summary>
    /// The answer's content is returned as text, without being parsed.
    /// </summary>
    public async Task<string> AddRulesetsAsync(AddRulesetsRequest request) =>
        (await SendAsync("/add-rulesets", request, CancellationToken.None)).Content;

    public async Task<string> SuppressRuleAsync(SuppressRuleRequest request) =>
        (await SendAsync("/suppress-rule", request, CancellationToken.None)).Content;

    public void Dispose() => client?.Dispose();

    private async Task<T> SendAsync<T>(string path, object body, CancellationToken cancellationToken) =>
        JsonSerializer.Deserialize<T>((await SendAsync(path, body, cancellationToken)).Content, JsonOptions);

    private async Task<RestResponse> SendAsync(string path, object body, CancellationToken cancellationToken)
    {
        var request = new RestRequest(path, body == null ? Method.Get : Method.Post);
        if (body != null)
        {
            request.AddJsonBody(body);
        }

        var response = await GetClient().ExecuteAsync(request, cancellationToken);
        // Checked before the success test, so a canceled call surfaces as
        // OperationCanceledException and is not reported as an analyzer failure.
        cancellationToken.ThrowIfCancellationRequested();
        if (!response.IsSuccessful)
        {
            // The message comes from the first of these that is present: the analyzer's JSON error
            // message, the transport error, or a text with the status code.
            throw new StaticAnalyzerException(ReadError(response) ?? response.ErrorMessage ?? $"The static analyzer answered {(int)response.StatusCode} to {path}.", response.ErrorException);
        }

        return response;
    }

    private static string ReadError(RestResponse response)
    {
        try
        {
            // Null or non-JSON content throws inside the try and gives null, so the caller falls
            // back to the next message.
            return JsonSerializer.Deserialize<StaticAnalyzerErrorResponse>(response.Content, JsonOptions)?.Message;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private RestClient GetClient()
    {
        // A null Port matches a null clientPort, so nothing is rebuilt. If Port changes from 5000
        // to 5001, the old client is disposed and a new one points at 5001.
        if (client == null || clientPort != Port)
        {
            client?.Dispose();
            client = new RestClient(new RestClientOptions(string.Format(Consts.StaticAnalyzerAddress, Port ?? Consts.StaticAnalyzerDefaultPort))
            {
                MaxTimeout = Consts.StaticAnalyzerRequestTimeoutMs,
            });
            clientPort = Port;
        }

        return client;
    }
}
