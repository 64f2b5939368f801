/*
 * Reads environments and the default environment through the secured client. The second test keeps
 * one client factory, settings object and session across two sites. It switches between them by
 * changing the settings' default URL and the session's account, then creating a new client. It
 * expects each client to read the site and organization in effect when that client was created.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services.Impl;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(ApiServerCollection.Name)]
public class EnvironmentsTests(ApiServerFixture server)
{
    [Fact]
    public async Task ListsTheEnvironmentsOfTheEnvHostGroupWithItsDefault()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var environments = await client.GetEnvironmentsAsync();

        Assert.Equal(["prod", "staging"], environments.Select(environment => environment.Name));
        Assert.Equal("prod", (await client.GetDefaultEnvironmentAsync()).Slug);
    }

    [Fact]
    public async Task AnAccountOfAnotherOrganizationOnAnotherSiteReadsItsOwnEnvironments()
    {
        using var otherSite = new OtherSite();
        var credentials = new MemoryCredentialStore();
        var settings = server.CreateSettings();
        // Added after the fixture's own account, so it is Accounts[1] below.
        settings.Accounts.Add(new Account { OrganizationId = "org-2", OrganizationName = "Other" });
        var session = new SessionContext(settings);
        var factory = new DatadogClientFactory(NullLogger.Instance, settings, session, credentials, Policies.CreateRegistry());
        await server.SignInAsync(factory, credentials);
        await otherSite.SignInAsync(factory, credentials, "org-2");

        using (var client = factory.CreateSecuredClient())
        {
            Assert.Equal("prod", (await client.GetDefaultEnvironmentAsync()).Slug);
        }

        settings.DefaultURL = otherSite.Address;
        session.Account = settings.Accounts[1];
        using var other = factory.CreateSecuredClient();

        Assert.Equal(["qa", "staging"], (await other.GetEnvironmentsAsync()).Select(environment => environment.Name));
        Assert.Equal("qa", (await other.GetDefaultEnvironmentAsync()).Slug);
    }

    /// <summary>A second site whose organization ("org-2") has "qa" where the example has "prod".</summary>
    private sealed class OtherSite() : ApiServerFixture(WriteData())
    {
        private static string WriteData()
        {
            var data = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data.json");
            // A copy of the example data with org-1 changed to org-2 and prod changed to qa is
            // written to a fresh temporary directory for each instance. So this site's default is
            // qa while the first site's stays prod.
            File.WriteAllText(data, File.ReadAllText(ExampleDataFile).Replace("org-1", "org-2").Replace("prod", "qa"));
            return data;
        }
    }
}
