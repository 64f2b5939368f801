/*
 * Follows two log statements from the editor's tagger to the adornments beside them. Both are
 * collected, and the first is matched to a cluster of the checkout service. The patterns and
 * message adornment view models then open a popup and navigate to log explorer links. Collecting
 * and matching repeat inside WaitUntilAsync until the match succeeds.
 */
using Datadog.VisualStudio.Core.Logs;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(InsightsCollection.Name)]
public class LogPatternsTests(InsightsFixture fixture)
{
    [Fact]
    public async Task AFilesLogStatementsFindTheLogPatternsOfTheirService()
    {
        using var services = await fixture.CreateServicesAsync();
        services.GetRequiredService<ISessionContext>().Services = ["checkout"];
        var logs = services.GetRequiredService<ILogsService>();
        // As the editor's tagger reads logger.LogInformation("Order {Id} placed for customer {Customer}", …) and a second call.
        var placed = new LogLineInfo { LogLevel = "info", LoggerName = "Shop.Orders.OrderService", MessageFormat = new([new TextFragment("Order "), Placeholder.Instance, new TextFragment(" placed for customer "), Placeholder.Instance]) };
        // Has no logger name and text with no matching cluster, so it is expected to find none and
        // is shown through the message adornment instead.
        var refunded = new LogLineInfo { LogLevel = "info", MessageFormat = new([new TextFragment("Refund sent")]) };

        // The tagger reports its statements on every pass over the file.
        SimilarClusters clusters = null;
        await InsightsFixture.WaitUntilAsync(() =>
        {
            logs.CollectLogLineInfo(placed);
            logs.CollectLogLineInfo(refunded);
            return logs.FindCorrespondingClusterTemplates(placed, out clusters);
        });

        var patterns = services.GetRequiredService<LogPatternsAdornmentViewModel>();
        Assert.True(patterns.Update(new LogLineTag(clusters)));
        patterns.PopupCommand.Execute(null);
        Assert.True(patterns.IsPopupVisible);
        var cluster = Assert.Single(patterns.Clusters);
        Assert.Equal("Order [wildcard]*[/wildcard] placed for customer [wildcard]*[/wildcard]", cluster.Template);
        Assert.NotEmpty(cluster.Volume);
        // The cluster's own query string is the first link visited.
        patterns.NavigateCommand.Execute(cluster.SearchQueryString);

        Assert.False(logs.FindCorrespondingClusterTemplates(refunded, out _));
        var message = services.GetRequiredService<LogInsightAdornmentViewModel>();
        Assert.True(message.Update(new LogMessageTag(refunded)));
        message.NavigateCommand.Execute(null);

        // Both links are the signed-in site's log explorer, which the navigator resolves.
        var visited = ((FakeNavigator)services.GetRequiredService<INavigator>()).Visited;
        Assert.All(visited, link => Assert.StartsWith("logs?", link));
        // The second link comes from the message adornment and holds the statement's text escaped,
        // so it is unescaped before looking for Refund.
        Assert.Contains("Refund", Uri.UnescapeDataString(visited[1]));
    }

    /// <summary>
    /// Tag records carrying only what each adornment view model reads from its tag.
    /// </summary>
    private sealed record LogLineTag(SimilarClusters SimilarClusters) : ILogLineAdornmentTag;

    private sealed record LogMessageTag(LogLineInfo LogLine) : ILogMessageAdornmentTag;
}
