using System.Net.Http;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;
using Polly.Registry;

namespace Datadog.VisualStudio.Core.Services.Impl;

using ILogger = Microsoft.Extensions.Logging.ILogger;

/// <summary>
/// Builds the web API clients for the site the user set (DefaultURL). The secured client carries the access token
/// stored for the session's account, keyed by its organization id, and refreshes it when the site refuses it.
/// </summary>
public class DatadogClientFactory(
    ILogger logger,
    IUserSettings userSettings,
    ISessionContext session,
    ICredentialStore credentialStore,
    IReadOnlyPolicyRegistry<string> policyRegistry) : IDatadogClientFactory
{
    private static readonly string userAgent = $"{Consts.TelemetryService}/{typeof(DatadogClientFactory).Assembly.GetName().Version}";

    /// <summary>
    /// The site takes each refresh token once, so refreshes run one at a time.
    /// </summary>
    private readonly SemaphoreSlim refreshing = new(1, 1);

    public IDatadogClient CreateSecuredClient()
    {
        ICredential credential = null;
        var account = session.Account;
        if (account != null && !credentialStore.GetAccessToken(account.OrganizationId, out credential))
        {
            credential = null;
        }

        return new DatadogClient(userSettings.DefaultURL, logger, credential, policyRegistry, userAgent)
        {
            RefreshAccessToken = rejectedToken => RefreshAccessTokenAsync(account, rejectedToken),
            OrganizationId = account?.OrganizationId,
        };
    }

    public IAuthenticationClient CreateAuthenticationClient(string address) =>
        new AuthenticationClient(address, Consts.ClientId, Consts.Callback, Consts.Scope, userAgent);

    /// <summary>
    /// When the site refuses the refresh token, the account is marked expired and the settings are
    /// saved, so the session signs out and the sign-in bar asks to sign in again. A request that got
    /// no answer (an inner exception) leaves the account as it is.
    /// </summary>
    public async Task<string> RefreshAccessTokenAsync(Account account, string rejectedToken = null)
    {
        if (account is null)
        {
            return null;
        }

        await refreshing.WaitAsync();
        try
        {
            if (rejectedToken != null && credentialStore.GetAccessToken(account.OrganizationId, out var stored) && stored.Password != rejectedToken)
            {
                return stored.Password;
            }

            if (!credentialStore.GetRefreshToken(account.OrganizationId, out var refreshToken))
            {
                return null;
            }

            using var client = CreateAuthenticationClient(userSettings.DefaultURL);
            var token = await client.RefreshAccessTokenAsync(refreshToken.Password);
            credentialStore.SaveAccessToken(account.OrganizationId, token.Token);
            credentialStore.SaveRefreshToken(account.OrganizationId, token.RefreshToken);
            return token.Token;
        }
        catch (HttpRequestException ex) when (ex.InnerException is null)
        {
            logger.LogWarning(ex, "The sign-in to '{Organization}' has expired.", account.OrganizationName);
            account.Expired = true;
            await userSettings.SaveAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to refresh the access token of '{Organization}'.", account.OrganizationName);
        }
        finally
        {
            refreshing.Release();
        }

        return null;
    }
}
