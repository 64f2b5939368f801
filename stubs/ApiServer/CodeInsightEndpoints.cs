// Part of the web API stand-in (see Program.cs): code insights (errors, flaky tests, vulnerabilities) and their search.
using System.Text.Json.Nodes;

namespace ApiServer;

/// <summary>
/// An insight matches a search when its lastSeen falls in the time range and one of its targets is in a requested
/// environment and service (an empty service name stands for all), in one of the requested repositories and, for a
/// search by file, in that repository-relative file.
/// </summary>
public static class CodeInsightEndpoints
{
    public static void Map(WebApplication app, ApiData data)
    {
        app.MapPost("/api/v2/ucap/annotations/search", (JsonObject body) =>
        {
            var attributes = body["data"]?["attributes"];
            var remotes = (attributes?["repositories"] as JsonArray ?? []).SelectMany(Remotes).ToHashSet();
            return Results.Json(new { data = Search(data, attributes, target => remotes.Count == 0 || remotes.Contains(RepositoryUrl(target))) });
        });

        app.MapPost("/api/v2/ucap/annotations/search-by-file", (JsonObject body) =>
        {
            var attributes = body["data"]?["attributes"];
            var remotes = Remotes(attributes?["repository"]).ToHashSet();
            var file = ApiData.Text(attributes?["file_name"])?.TrimStart('/');
            return Results.Json(new
            {
                data = Search(data, attributes, target => remotes.Contains(RepositoryUrl(target)) && ApiData.Text(target["file"])?.TrimStart('/') == file),
            });
        });

        app.MapGet("/api/v2/ucap/annotations/{id}", (string id) =>
            data.Items("codeInsights").FirstOrDefault(insight => ApiData.Text(insight["id"]) == id) is { } insight
                ? Results.Json(new { data = insight })
                : Results.NotFound(new { errors = new[] { $"Code insight '{id}' not found." } }));
    }

    private static IEnumerable<JsonObject> Search(ApiData data, JsonNode attributes, Func<JsonNode, bool> inRepository)
    {
        var range = attributes?["search"]?["time_range"];
        var services = (attributes?["services"] as JsonArray ?? []).ToList();
        return data.Items("codeInsights")
                   .Where(insight => ApiData.InRange(insight["attributes"]?["lastSeen"], ApiData.Time(range?["from"]), ApiData.Time(range?["to"])) &&
                                     (insight["attributes"]?["targets"] as JsonArray ?? [])
                                    .Any(target => inRepository(target) && services.Any(service => InService(target, service))))
                   .ToList();
    }

    private static bool InService(JsonNode target, JsonNode service)
    {
        var name = ApiData.Text(service?["service"]);
        return ApiData.Text(target["environment"]) == ApiData.Text(service?["environment"]) &&
               (string.IsNullOrEmpty(name) || ApiData.Text(target["service"]) == name);
    }

    private static string RepositoryUrl(JsonNode target) => ApiData.NormalizeRepositoryUrl(ApiData.Text(target["repository_url"]));

    private static IEnumerable<string> Remotes(JsonNode repository) =>
        (repository?["remotes"] as JsonArray ?? [])
       .SelectMany(remote => new[] { ApiData.Text(remote?["fetch_url"]), ApiData.Text(remote?["push_url"]) })
       .Where(url => !string.IsNullOrEmpty(url))
       .Select(ApiData.NormalizeRepositoryUrl);
}
