namespace Datadog.VisualStudio.Core.Services;

public interface IDatadogClientFactory
{
    /// <summary>
    /// The secured client is used for the service; the authentication client is created for the
    /// given address.
    /// </summary>
    IDatadogClient CreateSecuredClient();
    IAuthenticationClient CreateAuthenticationClient(string address);
}
