using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Web;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>The tests that talk to the web API stand-in share one server.</summary>
[CollectionDefinition(Name)]
public class ApiServerCollection : ICollectionFixture<ApiServerFixture>
{
    public const string Name = "ApiServer";
}

/// <summary>
/// Runs the web API stand-in (stubs/ApiServer) on a free loopback port for the tests that share it, with the data
/// file that ships beside it or one the subclass names, and stops it when they are done.
/// </summary>
public class ApiServerFixture : IDisposable
{
    private readonly Process process;

    public ApiServerFixture()
        : this(null)
    {
    }

    private static readonly string ServerPath = typeof(ApiServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                                                                        .Single(attribute => attribute.Key == "ApiServerPath").Value;

    protected ApiServerFixture(string dataFile)
    {
        Address = $"http://127.0.0.1:{FreePort()}";

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            ArgumentList = { ServerPath, "--urls", Address, dataFile ?? ExampleDataFile },
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        var listening = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var output = new System.Text.StringBuilder();
        process = new Process { StartInfo = start, EnableRaisingEvents = true };
        process.OutputDataReceived += (_, e) =>
        {
            output.AppendLine(e.Data);
            if (e.Data?.Contains("Now listening on") == true)
            {
                listening.TrySetResult();
            }
        };
        process.ErrorDataReceived += (_, e) => output.AppendLine(e.Data);
        process.Exited += (_, _) => listening.TrySetException(new InvalidOperationException($"The API stand-in stopped:\n{output}"));
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
        {
            Dispose();
            throw new TimeoutException($"The API stand-in did not start:\n{output}");
        }
    }

    /// <summary>The address a user would set as DefaultURL to reach the stand-in.</summary>
    public string Address { get; }

    /// <summary>The example data that ships beside the stand-in.</summary>
    protected static string ExampleDataFile => Path.Combine(Path.GetDirectoryName(ServerPath)!, "data.json");

    /// <summary>
    /// Plays the browser of the sign-in dialog: opens the authorization address, follows the stand-in's redirects
    /// and returns the code it hands to the redirect address.
    /// </summary>
    public async Task<string> AuthorizeAsync(string authorizationAddress)
    {
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var address = new Uri(authorizationAddress);
        while (true)
        {
            using var response = await browser.GetAsync(address);
            var location = response.Headers.Location ?? throw new InvalidOperationException($"No redirect: {response.StatusCode}");
            address = location.IsAbsoluteUri ? location : new Uri(address, location);
            if (!address.AbsoluteUri.StartsWith(Address))
            {
                return HttpUtility.ParseQueryString(address.Query)["code"];
            }
        }
    }

    /// <summary>Signs in through the AuthenticationClient the way the sign-in dialog does, through SAML if given.</summary>
    public async Task<AccessToken> SignInAsync(IAuthenticationClient authentication, string samlOrganizationId = null)
    {
        var code = await AuthorizeAsync(samlOrganizationId == null
                                            ? authentication.GetAuthorizationAddress(Address, null)
                                            : authentication.GetSamlAuthorizationAddress(Address, samlOrganizationId));
        return await authentication.GetAccessTokenAsync(Address, code);
    }

    /// <summary>Settings whose DefaultURL is the stand-in and whose account is the data file's organization ("org-1").</summary>
    public UserSettings CreateSettings() => new(NullLogger.Instance, Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.json"))
    {
        DefaultURL = Address,
        Accounts = [new Account { OrganizationId = "org-1", OrganizationName = "Acme" }],
        AccountId = "org-1",
    };

    /// <summary>A client factory as the package builds it, with those settings.</summary>
    public DatadogClientFactory CreateFactory(ICredentialStore credentials)
    {
        var settings = CreateSettings();
        return new DatadogClientFactory(NullLogger.Instance, settings, new SessionContext(settings), credentials, Policies.CreateRegistry());
    }

    /// <summary>Signs in through the factory, the access token stored under the organization id as UserManager does.</summary>
    public async Task SignInAsync(IDatadogClientFactory factory, ICredentialStore credentials, string organizationId = "org-1")
    {
        using var authentication = factory.CreateAuthenticationClient(Address);
        credentials.SaveAccessToken(organizationId, (await SignInAsync(authentication)).Token);
    }

    /// <summary>That factory after signing in.</summary>
    public async Task<DatadogClientFactory> CreateSignedInFactoryAsync()
    {
        var credentials = new MemoryCredentialStore();
        var factory = CreateFactory(credentials);
        await SignInAsync(factory, credentials);
        return factory;
    }

    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(entireProcessTree: true);
            process.WaitForExit(10000);
        }

        process.Dispose();
        GC.SuppressFinalize(this);
    }
}
