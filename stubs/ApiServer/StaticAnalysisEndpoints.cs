// Part of the web API stand-in (see Program.cs): the static analysis rulesets the analyzer client reads.
namespace ApiServer;

/// <summary>
/// Rulesets in the data file ("staticAnalysisRulesets"): { "id", "attributes": { "name", "description",
/// "short_description", "rules": [{ "id", "name", "code" (base64), "language", "severity", "category", ... }] } }.
/// A language's default rulesets are those whose rules are in that language.
/// </summary>
public static class StaticAnalysisEndpoints
{
    public static void Map(WebApplication app, ApiData data)
    {
        app.MapGet("/api/v2/static-analysis/rulesets/{name}", (string name) =>
            data.Items("staticAnalysisRulesets").FirstOrDefault(ruleset => ApiData.Text(ruleset["id"]) == name) is { } ruleset
                ? Results.Json(new { data = ruleset })
                : Results.NotFound(new { errors = new[] { $"Ruleset '{name}' not found." } }));

        app.MapGet("/api/v2/static-analysis/default-rulesets/{language}", (string language) =>
        {
            var rulesets = data.Items("staticAnalysisRulesets")
                               .Where(ruleset => ruleset["attributes"]?["rules"]?.AsArray().Any(rule => string.Equals(ApiData.Text(rule?["language"]), language, StringComparison.OrdinalIgnoreCase)) == true)
                               .Select(ruleset => ApiData.Text(ruleset["id"]));
            return Results.Json(new { data = new { attributes = new { rulesets } } });
        });
    }
}
