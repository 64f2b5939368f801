using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;
using Polly.Registry;

namespace Datadog.VisualStudio.Core.Services.Impl;

using ILogger = Microsoft.Extensions.Logging.ILogger;

/// <summary>
/// Builds the web API clients for the site the user set (DefaultURL). The secured client carries the access token
/// stored for the session's account, keyed by its organization id.
/// </summary>
public class DatadogClientFactory(
    ILogger logger,
    IUserSettings userSettings,
    ISessionContext session,
    ICredentialStore credentialStore,
    IReadOnlyPolicyRegistry<string> policyRegistry) : IDatadogClientFactory
{
    private static readonly string userAgent = $"{Consts.TelemetryService}/{typeof(DatadogClientFactory).Assembly.GetName().Version}";

    public IDatadogClient CreateSecuredClient()
    {
        ICredential credential = null;
        var key = session.Account?.OrganizationId;
        if (key != null && !credentialStore.GetAccessToken(key, out credential))
        {
            credential = null;
        }

        return new DatadogClient(userSettings.DefaultURL, logger, credential, policyRegistry, userAgent);
    }

    public IAuthenticationClient CreateAuthenticationClient(string address) =>
        new AuthenticationClient(address, Consts.ClientId, Consts.Callback, Consts.Scope, userAgent);
}
