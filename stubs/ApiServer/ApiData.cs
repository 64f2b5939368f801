// Part of the web API stand-in (see Program.cs): the data file and the helpers the endpoints filter it with.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ApiServer;

/// <summary>
/// The data file: one JSON object whose arrays ("hostGroups", "services", "codeInsights", ...) hold the records the
/// endpoints filter. A string "now" or "now-&lt;n&gt;&lt;m|h|d&gt;" anywhere in it is read as that moment before the
/// server started, so the data keeps falling inside recent time frames.
/// </summary>
public sealed class ApiData
{
    private static readonly Regex relativeTime = new(@"^now(?:-(\d+)([mhd]))?$", RegexOptions.Compiled);

    private readonly JsonObject root;

    public ApiData(string path)
    {
        root = JsonNode.Parse(File.ReadAllText(path))!.AsObject();
        ResolveTimes(root, DateTime.UtcNow);
    }

    public JsonNode this[string name] => root[name];

    public IEnumerable<JsonObject> Items(string name) => (root[name] as JsonArray)?.OfType<JsonObject>() ?? [];

    public static DateTime? Time(JsonNode node) =>
        node is JsonValue value && value.TryGetValue<string>(out var text) &&
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
            ? time
            : null;

    public static bool InRange(JsonNode node, DateTime? from, DateTime? to) =>
        Time(node) is { } time && (from is null || time >= from) && (to is null || time <= to);

    public static string Text(JsonNode node) => node is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    public static IEnumerable<string> Texts(JsonNode node) => (node as JsonArray)?.Select(Text).Where(t => t != null) ?? [];

    /// <summary>
    /// A repository address without scheme, user, ".git" and trailing slash, so the ssh and https forms of one
    /// remote compare equal: git@host:org/repo.git and https://host/org/repo give host/org/repo.
    /// </summary>
    public static string NormalizeRepositoryUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }

        var text = Regex.Replace(url.Trim(), @"^[a-z+]+://", string.Empty, RegexOptions.IgnoreCase);
        text = Regex.Replace(text, @"^[^@/]+@", string.Empty);
        text = Regex.Replace(text, @"^([^/:]+):(?!\d)", "$1/");
        text = text.TrimEnd('/');
        return (text.EndsWith(".git", StringComparison.OrdinalIgnoreCase) ? text[..^4] : text).ToLowerInvariant();
    }

    private static void ResolveTimes(JsonNode node, DateTime now)
    {
        switch (node)
        {
            case JsonObject obj:
                foreach (var (key, child) in obj.ToList())
                {
                    if (Resolve(child, now) is { } time)
                    {
                        obj[key] = time;
                    }
                    else
                    {
                        ResolveTimes(child, now);
                    }
                }

                break;
            case JsonArray array:
                for (var i = 0; i < array.Count; i++)
                {
                    if (Resolve(array[i], now) is { } time)
                    {
                        array[i] = time;
                    }
                    else
                    {
                        ResolveTimes(array[i], now);
                    }
                }

                break;
        }
    }

    private static string Resolve(JsonNode node, DateTime now)
    {
        var match = relativeTime.Match(Text(node) ?? string.Empty);
        if (!match.Success)
        {
            return null;
        }

        var amount = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0;
        var time = match.Groups[2].Value switch
        {
            "m" => now.AddMinutes(-amount),
            "h" => now.AddHours(-amount),
            _ => now.AddDays(-amount),
        };
        return time.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// A search query as the client writes it: field terms (env:prod, service:checkout, service:("a" OR "b"),
/// status:*) and quoted phrases, grouped in parentheses and joined with OR, that the text must contain:
/// (("a" "b") OR ("c")) matches a text holding both a and b, or c.
/// </summary>
public sealed class SearchQuery
{
    private static readonly Regex term = new(@"(?<field>[\w.@-]+):(?:\((?<value>[^()]*)\)|""(?<value>[^""]*)""|(?<value>[^\s()]+))");
    private static readonly Regex group = new(@"\(([^()]*)\)");
    private static readonly Regex phrase = new(@"""([^""]*)""");

    private readonly Dictionary<string, List<string>> fields = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<List<string>> clauses = [];

    public SearchQuery(string query)
    {
        query ??= string.Empty;
        foreach (Match match in term.Matches(query))
        {
            fields[match.Groups["field"].Value] = match.Groups["value"].Value
                                                       .Split(" OR ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                                       .Select(v => v.Trim('"'))
                                                       .ToList();
        }

        var rest = term.Replace(query, string.Empty);
        var groups = group.Matches(rest).Select(m => m.Groups[1].Value).ToList();
        foreach (var text in groups.Count > 0 ? groups : [rest])
        {
            var phrases = phrase.Matches(text).Select(m => m.Groups[1].Value).ToList();
            if (phrases.Count > 0)
            {
                clauses.Add(phrases);
            }
        }
    }

    /// <summary>A field the query does not name, or names with *, matches any value.</summary>
    public bool Matches(string field, string value) =>
        !fields.TryGetValue(field, out var values) || values.Contains("*") ||
        values.Contains(value ?? string.Empty, StringComparer.OrdinalIgnoreCase);

    public bool MatchesText(string text) =>
        clauses.Count == 0 || clauses.Any(clause => clause.All(p => text?.Contains(p, StringComparison.Ordinal) == true));
}
