using System.Net;
using System.Net.Http;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Registry;
using RestSharp;
using RestSharp.Authenticators;

namespace Datadog.VisualStudio.Core.Services.Impl;

using ILogger = Microsoft.Extensions.Logging.ILogger;

/// <summary>
/// Sends requests to the web API at the given address with the credential's token as bearer
/// token, and reads the JSON answers. A failed request raises a DatadogClientException.
/// </summary>
public abstract class DatadogClientBase : IDisposable
{
    protected readonly IReadOnlyPolicyRegistry<string> policyRegistry;
    private readonly RestClient client;
    private readonly ILogger clientLogger;
    private string accessToken;

    protected DatadogClientBase(string address, ICredential credential, IReadOnlyPolicyRegistry<string> policyRegistry, string userAgent, ILogger logger)
    {
        this.policyRegistry = policyRegistry;
        clientLogger = logger;
        client = new RestClient(new RestClientOptions(address) { UserAgent = userAgent });

        if (!string.IsNullOrEmpty(credential?.Password))
        {
            client.Authenticator = new JwtAuthenticator(accessToken = credential.Password);
        }
    }

    /// <summary>
    /// Given the access token the site refused, returns the token to send instead, or null when there is none.
    /// </summary>
    public Func<string, Task<string>> RefreshAccessToken { get; init; }

    /// <summary>
    /// Sends the request and reads the answer as T. With usePolicy, the request runs through the
    /// registry's client policy when one is registered.
    /// </summary>
    protected Task<T> ExecuteAsync<T>(RestRequest request, bool usePolicy = true, CancellationToken cancellationToken = default) =>
        RunAsync(async token => (await SendAsync(() => client.ExecuteAsync<T>(request, token), request, token)).Data, usePolicy, cancellationToken);

    protected Task ExecuteAsync(RestRequest request, bool usePolicy = true, CancellationToken cancellationToken = default) =>
        RunAsync(async token => await SendAsync(() => client.ExecuteAsync(request, token), request, token), usePolicy, cancellationToken);

    public void Dispose()
    {
        client.Dispose();
    }

    /// <summary>
    /// A request that got no answer or a server error throws HttpRequestException inside the client policy, which
    /// may send it again; one whose token was refused is sent once more with a refreshed token. What still fails
    /// reaches the caller as DatadogClientException.
    /// </summary>
    private async Task<T> RunAsync<T>(Func<CancellationToken, Task<T>> action, bool usePolicy, CancellationToken cancellationToken)
    {
        try
        {
            if (usePolicy && policyRegistry != null && policyRegistry.TryGet<IAsyncPolicy>(PolicyNames.ClientPolicy, out var policy))
            {
                return await policy.ExecuteAsync(action, cancellationToken);
            }

            return await action(cancellationToken);
        }
        catch (HttpRequestException e)
        {
            throw new DatadogClientException(e.Message, e.InnerException);
        }
    }

    private async Task<TResponse> SendAsync<TResponse>(Func<Task<TResponse>> send, RestRequest request, CancellationToken cancellationToken)
        where TResponse : RestResponse
    {
        var response = await send();
        if (response.StatusCode == HttpStatusCode.Unauthorized && RefreshAccessToken != null && await RefreshAccessToken(accessToken) is { } refreshed)
        {
            client.Authenticator = new JwtAuthenticator(accessToken = refreshed);
            response = await send();
        }

        cancellationToken.ThrowIfCancellationRequested();

        if (!response.IsSuccessful)
        {
            var message = response.StatusCode == 0
                ? $"Request '{request.Resource}' failed: {response.ErrorMessage}"
                : $"Request '{request.Resource}' failed with status {(int)response.StatusCode} ({response.StatusCode}).";
            clientLogger?.LogDebug(response.ErrorException, message);

            if (response.StatusCode == 0 || (int)response.StatusCode >= 500)
            {
                throw new HttpRequestException(message, response.ErrorException);
            }

            throw new DatadogClientException(message, response.ErrorException);
        }

        return response;
    }
}
