// Part of the web API stand-in (see Program.cs): profile types, profile analytics and flame graphs.
using System.Text.Json.Nodes;

namespace ApiServer;

/// <summary>
/// Profiles in the data file: { "service", "env", "family", "version", "type", "timestamp", "frameSchema",
/// "frames", "strings", "flameGraph" }, where a flame graph node is [frame key, total, [child nodes]].
/// </summary>
public static class ProfileEndpoints
{
    public static void Map(WebApplication app, ApiData data)
    {
        app.MapGet("/api/ui/ide/profiles/types", () => Results.Json(new { data = data["profileTypes"] }));

        // Counts the profiles matching the search, grouped by the requested keys.
        app.MapPost("/api/ui/ide/profiles/analytics", (JsonObject body) =>
        {
            var groupBy = ApiData.Texts(body["group_by"]).ToList();
            var result = Search(data, body["search"])
                        .GroupBy(profile => string.Join("|", groupBy.Select(key => Key(profile, key))))
                        .Select(group => new
                        {
                            id = group.Key,
                            attributes = new
                            {
                                keys = groupBy.ToDictionary(key => key, key => Key(group.First(), key)),
                                results = new { count = (double)group.Count() },
                            },
                        });
            return Results.Json(new { data = result });
        });

        // Merges the latest max_profiles profiles of the requested type that match the search into one flame graph.
        app.MapPost("/api/ui/ide/profiles/flamegraph", (JsonObject body) =>
        {
            var type = ApiData.Text(body["profile_type"]);
            var max = body["max_profiles"]?.GetValue<int>() is > 0 and var m ? m : int.MaxValue;
            var profiles = Search(data, body["search"])
                          .Where(profile => ApiData.Text(profile["type"]) == type)
                          .OrderByDescending(profile => ApiData.Time(profile["timestamp"]))
                          .ToList();
            var family = profiles.Select(profile => ApiData.Text(profile["family"])).FirstOrDefault();
            profiles = profiles.Where(profile => ApiData.Text(profile["family"]) == family).Take(max).ToList();
            return profiles.Count == 0
                ? Results.NotFound(new { errors = new[] { "No profile matches the search." } })
                : Results.Json(new FlameGraphMerger(profiles).Result(family));
        });
    }

    private static string Key(JsonObject profile, string key) => ApiData.Text(profile[key]);

    private static IEnumerable<JsonObject> Search(ApiData data, JsonNode search)
    {
        var query = new SearchQuery(ApiData.Text(search?["query"]));
        var from = ApiData.Time(search?["timeframe"]?["from"]);
        var to = ApiData.Time(search?["timeframe"]?["to"]);
        return data.Items("profiles").Where(profile => query.Matches("env", ApiData.Text(profile["env"])) &&
                                                       query.Matches("service", ApiData.Text(profile["service"])) &&
                                                       ApiData.InRange(profile["timestamp"], from, to));
    }

    /// <summary>
    /// Joins flame graphs that have their own string and frame tables: each frame row is rewritten into one shared
    /// table, and nodes with the same frame under the same parent add their totals.
    /// </summary>
    private sealed class FlameGraphMerger
    {
        private readonly List<string> strings = [];
        private readonly Dictionary<string, int> stringIndex = [];
        private readonly List<int[]> frames = [];
        private readonly Dictionary<string, int> frameIndex = [];
        private readonly Node root;
        private readonly JsonNode schema;

        public FlameGraphMerger(IReadOnlyList<JsonObject> profiles)
        {
            schema = profiles[0]["frameSchema"];
            foreach (var profile in profiles)
            {
                var graph = (JsonArray)profile["flameGraph"];
                var node = Add(null, graph, profile);
                root ??= node;
            }
        }

        public object Result(string family) => new
        {
            family,
            frameSchema = schema,
            frames,
            strings,
            flameGraph = root.ToJson(),
        };

        private Node Add(Node parent, JsonArray source, JsonObject profile)
        {
            var key = Frame(profile, source[0]!.GetValue<int>());
            var node = parent == null ? root ?? new Node(key) : parent.Child(key);
            node.Total += source[1]!.GetValue<long>();
            foreach (var child in (source.Count > 2 ? source[2] as JsonArray : null) ?? [])
            {
                Add(node, (JsonArray)child, profile);
            }

            return node;
        }

        private int Frame(JsonObject profile, int key)
        {
            var row = ((JsonArray)profile["frames"])[key]!.AsArray()
                                                         .Select(index => Intern(ApiData.Text(profile["strings"]![index!.GetValue<int>()])))
                                                         .ToArray();
            var rowKey = string.Join(",", row);
            if (!frameIndex.TryGetValue(rowKey, out var merged))
            {
                frameIndex[rowKey] = merged = frames.Count;
                frames.Add(row);
            }

            return merged;
        }

        private int Intern(string text)
        {
            if (!stringIndex.TryGetValue(text, out var index))
            {
                stringIndex[text] = index = strings.Count;
                strings.Add(text);
            }

            return index;
        }
    }

    private sealed class Node(int key)
    {
        private readonly List<Node> children = [];

        public long Total { get; set; }

        public Node Child(int childKey)
        {
            var child = children.Find(c => c.Key == childKey);
            if (child == null)
            {
                children.Add(child = new Node(childKey));
            }

            return child;
        }

        public int Key { get; } = key;

        public JsonArray ToJson() => [Key, Total, new JsonArray(children.Select(c => (JsonNode)c.ToJson()).ToArray())];
    }
}
