using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

public interface IDatadogClientFactory
{
    /// <summary>
    /// The secured client is used for the service; the authentication client is created for the
    /// given address.
    /// </summary>
    IDatadogClient CreateSecuredClient();
    IAuthenticationClient CreateAuthenticationClient(string address);

    /// <summary>
    /// Exchanges the account's stored refresh token for new tokens and stores them; returns the new access token,
    /// or null. Given the access token the site refused, a stored one that differs from it is returned instead.
    /// </summary>
    Task<string> RefreshAccessTokenAsync(Account account, string rejectedToken = null);
}
