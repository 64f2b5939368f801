// Stand-in for the static analyzer server process. The extension's StaticAnalyzerServer starts it as
// `<StaticAnalyzerPath> --port N` (`--version` prints its version) and StaticAnalyzerClient calls it on
// http://127.0.0.1:N. A rule's base64 code is a regular expression (first line) with an optional
// replacement (second line) offered as its fix; each match is a violation with the rule's severity and
// category, unless a `no-dd-sa` comment on the line above or the configuration's `ignore` list names the
// rule. Configurations are YAML: `rulesets:` and `ignore:` lists of names.
using System.Text;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

if (args.Contains("--version"))
{
    Console.WriteLine(typeof(Rule).Assembly.GetName().Version!.ToString(3));
    return;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{args[Array.IndexOf(args, "--port") + 1]}");
var app = builder.Build();

app.MapGet("/ping", () => "ok");
app.MapPost("/shutdown", (IHostApplicationLifetime lifetime) => lifetime.StopApplication());
app.MapPost("/analyze", (AnalysisRequest request) => Analyzer.Analyze(request));
app.MapPost("/rulesets", (ConfigRequest request) => Handle(() => Results.Json(Config.Parse(request)["rulesets"])));
app.MapPost("/can-onboard", (ConfigRequest request) => Handle(() => Results.Json(Config.Parse(request) != null), Results.Json(false)));
app.MapPost("/add-rulesets", (ConfigRequest request) => Handle(() => Config.Add(request, "rulesets", request.Rulesets.ToArray())));
app.MapPost("/suppress-rule", (ConfigRequest request) => Handle(() => Config.Add(request, "ignore", request.Rule)));
app.Run();

static IResult Handle(Func<IResult> answer, IResult onError = null)
{
    try
    {
        return answer();
    }
    catch (Exception ex)
    {
        return onError ?? Results.Json(new { code = 400, error = ex.Message }, statusCode: 400);
    }
}

record Rule(string Id, string Name, string Code, string Severity, string Category);

record AnalysisRequest(List<Rule> Rules, string Configuration, string Code, string Filename);

record ConfigRequest(string Configuration, bool Encoded = true, List<string> Rulesets = null, string Rule = null);

static class Config
{
    public static Dictionary<string, List<string>> Parse(ConfigRequest request)
    {
        var yaml = request.Encoded ? Analyzer.Decode(request.Configuration ?? "") : request.Configuration ?? "";
        var config = new DeserializerBuilder().Build().Deserialize<Dictionary<string, List<string>>>(yaml) ?? new();
        config.TryAdd("rulesets", new());
        config.TryAdd("ignore", new());
        return config;
    }

    public static IResult Add(ConfigRequest request, string key, params string[] names)
    {
        var config = Parse(request);
        config[key] = (config[key] ?? new()).Union(names).ToList();
        var yaml = new SerializerBuilder().Build().Serialize(config);
        return Results.Text(request.Encoded ? Convert.ToBase64String(Encoding.UTF8.GetBytes(yaml)) : yaml);
    }
}

static class Analyzer
{
    private static readonly Regex Suppression = new(@"no-dd-sa(?::(\S+))?");

    public static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

    public static object Analyze(AnalysisRequest request)
    {
        var results = new List<object>();
        var errors = new List<string>();
        string text;
        List<string> ignored;
        try
        {
            text = Decode(request.Code);
            ignored = Config.Parse(new ConfigRequest(request.Configuration))["ignore"] ?? new();
        }
        catch (Exception ex)
        {
            return new { rule_responses = results, errors = new[] { $"{request.Filename}: {ex.Message}" } };
        }

        var lines = text.Split('\n');
        foreach (var rule in (request.Rules ?? new()).Where(rule => !ignored.Contains(rule.Name)))
        {
            try
            {
                // Unlike the real analyzer, which runs a rule's code as JavaScript over the parsed
                // syntax tree, this stub never parses the source. It only takes the first line as
                // a regular expression over the raw text. A pattern that fails to build, or that
                // runs past the one-second match timeout, adds one entry to errors, and the
                // remaining rules still run.
                var code = Decode(rule.Code).Split('\n', 2);
                var regex = new Regex(code[0].TrimEnd('\r'), RegexOptions.Multiline, TimeSpan.FromSeconds(1));
                var violations = regex.Matches(text)
                    .Select(match => (match, start: Position(text, match.Index), end: Position(text, match.Index + match.Length)))
                    .Where(found => !IsSuppressed(lines, found.start.Line, rule.Name))
                    .Select(found => new
                    {
                        start = found.start,
                        end = found.end,
                        message = $"'{found.match.Value}' matches {rule.Name}",
                        severity = rule.Severity,
                        category = rule.Category,
                        fixes = code.Length < 2 ? [] : new[] { Fix(found.match, code[1].TrimEnd('\r'), found.start, found.end) },
                    })
                    .ToList();
                results.Add(new { identifier = rule.Id, violations });
            }
            catch (Exception ex)
            {
                errors.Add($"{rule.Name}: {ex.Message}");
            }
        }

        return new { rule_responses = results, errors };
    }

    // 1-based line and column of an offset; an end offset gives the column after the match.
    private static Position Position(string text, int offset)
    {
        var lineStart = offset == 0 ? 0 : text.LastIndexOf('\n', offset - 1) + 1;
        return new Position(text.Take(offset).Count(c => c == '\n') + 1, offset - lineStart + 1);
    }

    private static bool IsSuppressed(string[] lines, int line, string ruleName)
    {
        var comment = line > 1 ? Suppression.Match(lines[line - 2]) : Match.Empty;
        return comment.Success && (!comment.Groups[1].Success || comment.Groups[1].Value.Split(',').Contains(ruleName));
    }

    private static object Fix(Match match, string replacement, Position start, Position end)
    {
        var content = match.Result(replacement);
        var editType = content.Length == 0 ? "REMOVE" : "UPDATE";
        return new
        {
            description = content.Length == 0 ? "Remove" : $"Replace with '{content}'",
            edits = new[] { new { start, end, content, edit_type = editType } },
        };
    }
}

record Position(int Line, int Col);
