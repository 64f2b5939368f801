// Part of the web API stand-in (see Program.cs): the signed-in user, environments, services and repositories.
using System.Text.Json.Nodes;

namespace ApiServer;

public static class CatalogEndpoints
{
    /// <summary>
    /// No route mapped here reads the request's token, so a caller that never signed in still gets
    /// the data file's records, unlike Datadog's API, which rejects requests that are not
    /// authenticated.
    /// </summary>
    public static void Map(WebApplication app, ApiData data)
    {
        app.MapGet("/api/v2/current_user", () => Results.Json(new { data = data["user"] }));

        app.MapGet("/api/ui/apm/host_groups", () =>
            Results.Json(new { data = new { attributes = new { host_groups = data["hostGroups"] } } }));

        // The environments each service was seen in within [from, to] (Unix seconds).
        app.MapGet("/trace/api/services_by_env", (long from, long to) =>
        {
            var start = DateTimeOffset.FromUnixTimeSeconds(from).UtcDateTime;
            var end = DateTimeOffset.FromUnixTimeSeconds(to).UtcDateTime;
            return Results.Json(data.Items("services")
                                    .Where(service => ApiData.InRange(service["lastSeen"], start, end))
                                    .SelectMany(service => ApiData.Texts(service["environments"])
                                                                  .Select(env => (env, name: ApiData.Text(service["name"]))))
                                    .GroupBy(pair => pair.env)
                                    .ToDictionary(group => group.Key, group => group.Select(pair => pair.name).Distinct().ToList()));
        });

        app.MapGet("/api/v2/services/definitions", (HttpRequest request) =>
        {
            var number = int.TryParse(request.Query["page[number]"], out var n) ? n : 0;
            var size = int.TryParse(request.Query["page[size]"], out var s) ? s : 100;
            return Results.Json(new { data = data.Items("serviceDefinitions").Skip(number * size).Take(size) });
        });

        app.MapGet("/api/v2/services/definitions/{service}", (string service) =>
            data.Items("serviceDefinitions").FirstOrDefault(d => ApiData.Text(d["attributes"]?["schema"]?["dd-service"]) == service) is { } definition
                ? Results.Json(new { data = definition })
                : Results.NotFound(new { errors = new[] { $"Service '{service}' not found." } }));

        app.MapPost("/api/v2/source-code-integration/repo-ids/search", (JsonObject body) =>
        {
            var wanted = ApiData.Texts(body["data"]?["attributes"]?["repository_urls"]).Select(ApiData.NormalizeRepositoryUrl).ToHashSet();
            var repositories = data.Items("repositories")
                                   .Where(repo => wanted.Contains(ApiData.NormalizeRepositoryUrl(ApiData.Text(repo["repository_url"]))));
            return Results.Json(new { data = new { attributes = new { repositories } } });
        });

        // The services built from the given repositories that were seen within the time frame.
        app.MapPost("/api/v2/ide/services/search", (JsonObject body) =>
        {
            var attributes = body["data"]?["attributes"];
            var ids = ApiData.Texts(attributes?["repository_ids"]).ToHashSet();
            var urls = data.Items("repositories")
                           .Where(repo => ids.Contains(ApiData.Text(repo["repository_id"])))
                           .Select(repo => ApiData.NormalizeRepositoryUrl(ApiData.Text(repo["repository_url"])))
                           .ToHashSet();
            var services = data.Items("services")
                               .Where(service => urls.Contains(ApiData.NormalizeRepositoryUrl(ApiData.Text(service["repositoryUrl"]))) &&
                                                 ApiData.InRange(service["lastSeen"], ApiData.Time(attributes?["from"]), ApiData.Time(attributes?["to"])))
                               .Select(service => ApiData.Text(service["name"]))
                               .ToList();
            return Results.Json(new { data = new { attributes = new { services } } });
        });
    }
}
