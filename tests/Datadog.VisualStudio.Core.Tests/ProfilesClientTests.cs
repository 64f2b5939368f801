/*
 * Through a signed-in client on the API server fixture, reads the profile types of the "dotnet"
 * family and a merged profile for one service and environment, then checks the type ids, the
 * family, the flame graph total and the top function's name.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(ApiServerCollection.Name)]
public class ProfilesClientTests(ApiServerFixture server)
{
    [Fact]
    public async Task ReadsTheProfileTypesOfAFamilyAndAFlameGraphOfTheRecentProfiles()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();
        var timeframe = Timeframe.Default();

        var types = await client.GetProfileTypesAsync("dotnet");
        var profile = await client.GetProfileAsync(new ProfileRequest("cpu", "checkout", "prod", 10, timeframe.Start, timeframe.End));

        // The ids are compared in order, so the order in which the client returns them is part of
        // what is tested.
        Assert.Equal(["cpu", "alloc-size"], types.Select(type => type.Id));
        Assert.Equal("dotnet", profile.Family);
        // The two profiles of the last four hours, merged: 100 + 50.
        Assert.Equal(150, profile.FlameGraph.TotalValue);
        // GetTopFunctions(1) must give exactly one function, and its first frame names the
        // function with the largest value.
        Assert.Equal("OrderService.ValidateCart", profile.GetFrameName(profile.GetTopFunctions(1).Single().Frames.First()));
    }
}
