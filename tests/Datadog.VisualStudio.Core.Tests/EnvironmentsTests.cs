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
}
