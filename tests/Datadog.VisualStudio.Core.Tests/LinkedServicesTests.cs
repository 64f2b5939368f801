/*
 * Through a signed-in secured client, checks that the repository lookup turns the solution's
 * remote URL into one repository id. It then checks that the services suggested for that id over
 * the past seven days come back as checkout, then cart.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(ApiServerCollection.Name)]
public class LinkedServicesTests(ApiServerFixture server)
{
    [Fact]
    public async Task SuggestsTheServicesRecentlySeenFromTheSolutionsRepository()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var repositories = await client.GetRemoteRepositoriesAsync(new RemoteRepositoriesRequest(["git@github.com:acme/shop.git"]));
        var ids = repositories.Attributes.Repositories.Select(repository => repository.Id).ToList();
        var services = await client.GetSuggestedServicesAsync(new GetSuggestedServicesRequest(DateTime.UtcNow.AddDays(-7), DateTime.UtcNow, ids));

        Assert.Equal(["repo-shop"], ids);
        Assert.Equal(["checkout", "cart"], services);
    }
}
