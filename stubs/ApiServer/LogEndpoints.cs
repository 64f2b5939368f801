// Part of the web API stand-in (see Program.cs): log pattern clustering, started, polled and cancelled.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

/// <summary>
/// Log events in the data file: { "timestamp", "message", and a field for each facet the query or the clustering
/// names, such as "service", "env", "status", "custom.logger.name" }. A started query answers "running"; the first
/// poll clusters the matching events: one cluster for each set of clustering fields and message with its words that
/// hold digits marked as wildcards: "Order [wildcard]*[/wildcard] placed".
/// </summary>
public static class LogEndpoints
{
    private static readonly Regex variableWord = new(@"\S*\d\S*", RegexOptions.Compiled);

    public static void Map(WebApplication app, ApiData data)
    {
        var queries = new ConcurrentDictionary<string, JsonObject>();

        app.MapPost("/api/v2/logs-analytics/cluster", (JsonObject body) =>
        {
            // The service takes 1 to 50 sample messages per cluster and rejects a query asking for another number.
            if (body["options"]?["sampleLimit"]?.GetValue<int>() is < 1 or > 50)
            {
                return Results.BadRequest(new { errors = new[] { "sampleLimit must be between 1 and 50." } });
            }

            var requestId = Guid.NewGuid().ToString();
            queries[requestId] = body;
            return Results.Json(new { requestId, status = "running" });
        });

        app.MapGet("/api/v2/logs-analytics/cluster/{requestId}", (string requestId) =>
            queries.TryGetValue(requestId, out var body)
                ? Results.Json(new { requestId, status = "done", result = Cluster(data, body) })
                : Results.NotFound(new { errors = new[] { $"Query '{requestId}' not found." } }));

        app.MapDelete("/api/v2/logs-analytics/cluster/{requestId}", (string requestId) =>
            queries.TryRemove(requestId, out _) ? Results.Ok() : Results.NotFound());
    }

    private static object Cluster(ApiData data, JsonObject body)
    {
        var query = new SearchQuery(ApiData.Text(body["search"]?["query"]));
        var options = body["options"];
        var fields = ApiData.Texts(options?["clusteringFieldPaths"]).ToList();
        var eventLimit = options?["eventLimit"]?.GetValue<int>() ?? 0;
        var from = ApiData.Time(body["timestamp"]?["from"]);
        var to = ApiData.Time(body["timestamp"]?["to"]);

        var events = data.Items("logs")
                         .Where(log => ApiData.InRange(log["timestamp"], from, to) &&
                                       new[] { "env", "service", "status" }.All(f => query.Matches(f, ApiData.Text(log[f]))) &&
                                       query.MatchesText(ApiData.Text(log["message"])))
                         .ToList();
        var clustered = eventLimit > 0 ? events.Take(eventLimit).ToList() : events;

        var clusters = clustered
                      .GroupBy(log => string.Join("\n", fields.Select(f => ApiData.Text(log[f])).Append(Template(log))))
                      .OrderByDescending(group => group.Count())
                      .Select((group, rank) =>
                      {
                          var first = group.First();
                          var tags = fields.Where(f => ApiData.Text(first[f]) != null).ToDictionary(f => f, f => ApiData.Text(first[f]));
                          return new
                          {
                              rank = rank + 1,
                              numEvents = group.Count(),
                              template = Template(first),
                              searchQueryString = string.Join(" ", tags.Select(t => $"{t.Key}:{t.Value}").Append($"\"{Template(first, "*")}\"")),
                              earliestTimestamp = group.Min(log => ApiData.Time(log["timestamp"])),
                              latestTimestamp = group.Max(log => ApiData.Time(log["timestamp"])),
                              tags,
                          };
                      })
                      .ToList();

        return new
        {
            numEvents = events.Count,
            numClusters = clusters.Count,
            sampleLimit = options?["sampleLimit"]?.GetValue<int>() ?? 0,
            eventLimit,
            numClusteredEvents = clustered.Count,
            clusters,
        };
    }

    private static string Template(JsonObject log, string wildcard = "[wildcard]*[/wildcard]") =>
        variableWord.Replace(ApiData.Text(log["message"]) ?? string.Empty, wildcard);
}
