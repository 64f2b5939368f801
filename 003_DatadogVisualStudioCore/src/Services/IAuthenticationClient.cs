/*
 * Extends IDisposable; the refresh path in DatadogClientFactory disposes its instance through a
 * using declaration.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// OAuth sign-in: authorization addresses, token exchange, refresh and revocation.
/// </summary>
public interface IAuthenticationClient : IDisposable
{
    Task<User> GetUserAsync(string token);

    string GetSamlAuthorizationAddress(string address, string samlOrganizationId);

    string GetAuthorizationAddress(string address, string organizationId);

    Task<AccessToken> GetAccessTokenAsync(string site, string code);

    /// <summary>
    /// Returns both a new access token and a new refresh token; the factory saves both.
    /// </summary>
    Task<AccessToken> RefreshAccessTokenAsync(string refreshToken);

    Task RevokeAccessTokenAsync(string token);

    Task RevokeRefreshTokenAsync(string token);
}
