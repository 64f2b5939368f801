/*
 * Starts a log clustering query against the API server fixture and expects a completed answer with
 * a single cluster. LogsQueryBuilder builds the query from one statement's text for prod and
 * checkout over the default timeframe. Clustering by service, status and logger name is what puts
 * the logger name among the cluster's tags checked last.
 */
using Datadog.VisualStudio.Core.Logs.Impl;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(ApiServerCollection.Name)]
public class LogClustersTests(ApiServerFixture server)
{
    [Fact]
    public async Task StartsAClusteringQueryAndPollsItUntilDone()
    {
        using var client = (await server.CreateSignedInFactoryAsync()).CreateSecuredClient();
        var timeframe = Timeframe.Default();

        var response = await client.GetLogsAsync(new LogClustersRequest
        {
            Search = LogsQueryBuilder.Build([["Order", "placed for customer"]], "prod", ["checkout"]),
            From = timeframe.Start,
            To = timeframe.End,
            EventLimit = 10000,
            SampleLimit = 1,
            ClusteringFieldPaths = ["service", "status", "custom.logger.name"],
        }, CancellationToken.None);

        Assert.True(response.IsCompleted());
        var cluster = Assert.Single(response.Result.Clusters);
        Assert.Equal(3UL, cluster.NumEvents);
        Assert.Equal("Order [wildcard]*[/wildcard] placed for customer [wildcard]*[/wildcard]", cluster.Template);
        Assert.Equal("Shop.Orders.OrderService", cluster.Tags["custom.logger.name"]);
    }
}
