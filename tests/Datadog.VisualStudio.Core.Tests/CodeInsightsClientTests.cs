using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>
/// Joining the collection makes every test here use the one server process the fixture starts.
/// </summary>
[Collection(ApiServerCollection.Name)]
public class CodeInsightsClientTests(ApiServerFixture server)
{
    private static readonly HostEnvironment prod = new("prod", "prod", true);

    /// <summary>
    /// Passed with the requests as the solution's repository: one origin remote on branch main.
    /// </summary>
    private static readonly RepositoryMetadata shop = new()
    {
        Remotes = [new RemoteRepositoryMetadata { Name = "origin", FetchURL = "https://github.com/acme/shop.git", PushURL = "https://github.com/acme/shop.git" }],
        HeadBranch = "main",
    };

    [Fact]
    public async Task FindsTheSolutionsRecentInsightsInTheEnvironment()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var insights = await client.GetCodeInsightsAsync(new GetCodeInsightsRequest(Timeframe.Default(), prod, ["checkout"], [shop]));

        // Assert.Equal on sequences also checks order, so the client must give the insights in
        // exactly this order.
        Assert.Equal(["ins-error-1", "ins-vuln-1"], insights.Select(insight => insight.Id));
    }

    [Fact]
    public async Task FindsTheInsightsOfOneFile()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var insights = await client.GetFileCodeInsightsAsync(
            new GetFileCodeInsightsRequest("src/Shop/Orders/OrderService.cs", Timeframe.Default(), prod, [], shop));

        var insight = Assert.Single(insights);
        Assert.Equal(42, insight.Attributes.Targets[0].Line);
    }

    [Fact]
    public async Task ReadsOneInsightById()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var insight = await client.GetCodeInsightAsync("ins-vuln-1");

        Assert.Equal("SQL injection", insight.Attributes.Name);
        Assert.Equal(CodeInsightPriority.Critical, insight.Attributes.Priority);
        Assert.Equal("src/Shop/Payments/PaymentStore.cs", insight.Attributes.Targets[0].FilePath);
    }

    [Fact]
    public async Task AnErrorAnswerReachesTheCallerAsDatadogClientException()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();

        var error = await Assert.ThrowsAsync<DatadogClientException>(() => client.GetCodeInsightAsync("no-such-insight"));

        // The exception's message carries the HTTP status of the failed answer.
        Assert.Contains("404", error.Message);
    }
}
