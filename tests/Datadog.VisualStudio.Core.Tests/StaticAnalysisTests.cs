/*
 * Runs the static analysis manager against a real analyzer process started from the directory
 * named in assembly metadata. The configuration file sits in a temporary repository folder, and
 * rulesets come from the API server fixture. The tests cover violations and fixes, suppressing a
 * rule in the configuration, onboarding with and without a configuration, keep-alive restarting a
 * stopped analyzer, updates unzipped from a local HttpListener, and scan totals, including
 * concurrent collection. Tests write the configuration before StartAsync, because StartAsync
 * initializes the manager and then reads the configuration. Dispose disposes the manager and
 * deletes the folder.
 */
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text.Json;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.StaticAnalysis.Impl;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>
/// The analyzer stand-in started by StaticAnalyzerServer from StaticAnalyzerPath on a free StaticAnalyzerPort, with
/// the rulesets of the web API stand-in, for a repository in a temporary folder.
/// </summary>
[Collection(ApiServerCollection.Name)]
public sealed class StaticAnalysisTests(ApiServerFixture api) : IDisposable
{
    private const string Code = """
        class Orders
        {
            void Save()
            {
                try { Write(); } catch { }
                // no-dd-sa:csharp-best-practices/avoid-console-write
                Console.WriteLine("saved");
                Console.Write("done");
            }
        }
        """;

    /// <summary>
    /// Single throws unless exactly one StaticAnalyzerDirectory attribute exists; off Windows the
    /// executable name loses its extension.
    /// </summary>
    private static readonly string AnalyzerPath = Path.Combine(
        typeof(StaticAnalysisTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "StaticAnalyzerDirectory").Value,
        OperatingSystem.IsWindows() ? StaticAnalyzerServer.ExecutableName : Path.GetFileNameWithoutExtension(StaticAnalyzerServer.ExecutableName));

    /// <summary>
    /// Each test instance gets a new empty folder, which serves as the repository and also holds
    /// the settings.
    /// </summary>
    private readonly string repository = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Every manager's action-bar factory returns this instance, so tests can read what the manager
    /// showed.
    /// </summary>
    private readonly ActionBar actionBar = new();
    private StaticAnalysisManager manager;
    private StaticAnalyzerClient client;

    private string ConfigFile => Path.Combine(repository, "static-analysis.datadog.yml");

    [Fact]
    public async Task AnalyzesAFileIntoViolationsWithPositionsSeveritiesAndFixes()
    {
        File.WriteAllText(ConfigFile, "rulesets:\n- csharp-best-practices\n");
        await StartAsync();

        var violations = (await manager.AnalyzeAsync("Orders.cs", Code, LanguageEnumeration.CSharp, "utf-8", default)).OrderBy(v => v.Start.Line).ToList();

        Assert.Equal(2, violations.Count);
        var emptyCatch = violations[0];
        Assert.Equal(("csharp-best-practices/no-empty-catch", "ERROR", "ERROR_PRONE"), (emptyCatch.RuleName, emptyCatch.Severity, emptyCatch.Category));
        Assert.EndsWith("/no-empty-catch", emptyCatch.HelpLink);
        Assert.Equal(new StaticAnalysisPosition { Line = 5, Col = 26 }, emptyCatch.Start);
        Assert.Equal(new StaticAnalysisPosition { Line = 5, Col = 35 }, emptyCatch.End);
        var edit = Assert.Single(Assert.Single(emptyCatch.Fixes).Edits);
        // The single fix edit starts where the violation starts and replaces the empty catch with
        // a rethrowing one.
        Assert.Equal(("UPDATE", "catch (Exception) { throw; }", emptyCatch.Start), (edit.EditType, edit.Content, edit.Start));
        Assert.Equal(("csharp-best-practices/avoid-console-write", "WARNING", 8), (violations[1].RuleName, violations[1].Severity, violations[1].Start.Line));
        Assert.Empty(violations[1].Fixes);
    }

    [Fact]
    public async Task SuppressingARuleForTheSolutionWritesItToTheConfigurationAndAnalysisHonoursIt()
    {
        File.WriteAllText(ConfigFile, "rulesets:\n- csharp-best-practices\n");
        await StartAsync();

        await manager.SuppressRuleAsync("csharp-best-practices/no-empty-catch");

        Assert.Contains("csharp-best-practices/no-empty-catch", File.ReadAllText(ConfigFile));
        var violation = Assert.Single(await manager.AnalyzeAsync("Orders.cs", Code, LanguageEnumeration.CSharp, "utf-8", default));
        Assert.Equal(8, violation.Start.Line);
    }

    [Fact]
    public async Task OnboardingAddsTheLanguagesDefaultRulesetsToAnExistingConfiguration()
    {
        File.WriteAllText(ConfigFile, "rulesets:\n- python-security\n");
        await StartAsync();
        // With only python-security configured, the fixture's rulesets give one rule.
        Assert.Equal(1, manager.RulesCount);

        await manager.OnboardingCheckAsync(LanguageEnumeration.CSharp);
        await manager.OnboardAsync(LanguageEnumeration.CSharp);

        // FirstTime is false because a configuration already existed, and the bar was shown once
        // for C#.
        Assert.Equal((false, LanguageEnumeration.CSharp, 1), (actionBar.FirstTime, actionBar.Language, actionBar.Shown));
        Assert.Contains("python-security", File.ReadAllText(ConfigFile));
        Assert.Contains("csharp-best-practices", File.ReadAllText(ConfigFile));
        // Adding csharp-best-practices adds its two rules, which is the count seen when it is
        // alone: 1 + 2 = 3.
        Assert.Equal(3, manager.RulesCount);
    }

    [Fact]
    public async Task WithoutConfigurationOnboardingOffersToCreateItAndCreatesIt()
    {
        await StartAsync();
        // The rules count as loaded, but with no configuration file there are none.
        Assert.True(manager.RulesLoaded);
        Assert.False(manager.HasRules);

        await manager.OnboardingCheckAsync(LanguageEnumeration.CSharp);
        await manager.OnboardAsync(LanguageEnumeration.CSharp);

        Assert.Equal((true, 1), (actionBar.FirstTime, actionBar.Shown));
        Assert.Contains("csharp-best-practices", File.ReadAllText(ConfigFile));
        Assert.Equal(2, manager.RulesCount);
        // Checking again after onboarding does not show the bar a second time, so Shown stays at
        // 1.
        await manager.OnboardingCheckAsync(LanguageEnumeration.CSharp);
        Assert.Equal(1, actionBar.Shown);
    }

    [Fact]
    public async Task KeepAliveRestartsAnAnalyzerThatStopped()
    {
        File.WriteAllText(ConfigFile, "rulesets:\n- csharp-best-practices\n");
        await StartAsync();
        await client.ShutdownAsync();
        // The predicate is synchronous, so .Result blocks until each availability check completes.
        await InsightsFixture.WaitUntilAsync(() => !client.IsServerAvailableAsync().Result);

        // While the analyzer is down, TryAnalyzeAsync returns null rather than throwing.
        Assert.Null(await manager.TryAnalyzeAsync("Orders.cs", Code, LanguageEnumeration.CSharp, "utf-8", default));

        await manager.KeepAliveAsync();

        Assert.Equal(2, (await manager.TryAnalyzeAsync("Orders.cs", Code, LanguageEnumeration.CSharp, "utf-8", default)).Count);
    }

    [Fact]
    public async Task AnUpdateIsTheFirstSupportedVersionAndOnlyInstalledWhenNewer()
    {
        var fileSystem = new FileSystem();
        // Reading the installed analyzer at AnalyzerPath gives version 0.1.0.
        var server = new StaticAnalyzerServer(NullLogger.Instance, fileSystem) { Path = AnalyzerPath };
        manager = CreateManager(server, fileSystem);
        Assert.Equal(new Version(0, 1, 0), server.GetVersion());
        // With 1.2.0 passed as the out-of-range entry, the first supported version is 0.1.0, the
        // same as the installed one, so UpdateAsync returns false.
        Assert.False(await manager.UpdateAsync(Versions("1.2.0", "0.1.0", "0.0.9")));

        using var download = new HttpListener();
        var address = $"http://127.0.0.1:{ApiServerFixture.FreePort()}/";
        download.Prefixes.Add(address);
        download.Start();
        // The download server starts before the update and answers one request.
        var served = ServeZipAsync(download, "0.3.0");
        // Path is moved into the temporary folder, so the install writes the file that the last
        // assertion reads.
        server.Path = Path.Combine(repository, "StaticAnalyzer", StaticAnalyzerServer.ExecutableName);

        // The first supported version, 0.3.0, is newer than 0.1.0, so it is downloaded and
        // installed and UpdateAsync returns true.
        Assert.True(await manager.UpdateAsync(Versions("1.2.0", "0.3.0", "0.2.0", address)));
        // Each version's URL is the address plus the version, so the requested path shows which
        // version was downloaded.
        Assert.Equal("0.3.0", await served);
        // The zip entry holds only the version text, so the installed file shows which archive was
        // unpacked.
        Assert.Equal("0.3.0", File.ReadAllText(server.Path));
    }

    [Fact]
    public async Task AScanTotalsTheIssuesBySeverityAndTheFilesThatFailed()
    {
        File.WriteAllText(ConfigFile, "rulesets:\n- csharp-best-practices\n- python-security\n");
        await StartAsync();
        var scan = new StaticAnalysisScan(1.0, 4, default);

        scan.Collect("Orders.cs", "Shop", await manager.AnalyzeAsync("Orders.cs", Code, LanguageEnumeration.CSharp, "utf-8", default));
        scan.Collect("run.py", "Tools", await manager.AnalyzeAsync("run.py", "eval(x)\n", LanguageEnumeration.Python, "utf-8", default));
        scan.Collect("Empty.cs", "Shop", await manager.AnalyzeAsync("Empty.cs", "class Empty { }", LanguageEnumeration.CSharp, "utf-8", default));
        // One analysis failure is counted by hand.
        scan.IncrementErrors();
        // The handler rethrows, so any failure while computing metrics fails the test.
        var files = scan.CalculateMetrics(exception => throw exception);

        // Empty.cs had no violations, so it is left out of the files with issues.
        Assert.Equal(["Orders.cs", "run.py"], files.Select(file => file.FileName));
        // Orders.cs has one ERROR and one WARNING and run.py has one critical issue: 3 issues, 2
        // critical and 1 warning, in 2 of the 3 files, plus the 1 error.
        Assert.Equal((3, 2, 1, 2, 3, 1), (scan.TotalIssues, scan.TotalCritical, scan.TotalWarnings, scan.TotalFilesWithIssues, scan.TotalAnalyzedFiles, scan.TotalErrors));
        Assert.Equal("Static code analysis found 3 issues (2 critical, 1 warnings) in 2 of 3 files. 1 files could not be analyzed.", scan.GetSummary());

        // Files analyzed at the same time each keep their entry.
        var parallel = new StaticAnalysisScan(1.0, 400000, default);
        // 4 threads × 100,000 calls makes 400,000 Collect calls on the same scan, and each must
        // leave one entry.
        var threads = Enumerable.Range(0, 4).Select(_ => new Thread(() => { for (var i = 0; i < 100000; i++) parallel.Collect("Orders.cs", "Shop", files[0].Violations); })).ToList();
        threads.ForEach(thread => thread.Start());
        threads.ForEach(thread => thread.Join());
        Assert.Equal(400000, parallel.Violations.Count);
    }

    public void Dispose()
    {
        // manager is null if a test failed before one was created.
        manager?.Dispose();
        Directory.Delete(repository, recursive: true);
    }

    private async Task StartAsync()
    {
        var fileSystem = new FileSystem();
        // The client uses a signed-in factory, so the analyzer's requests to the API fixture are
        // authenticated.
        client = new StaticAnalyzerClient(await api.CreateSignedInFactoryAsync());
        manager = CreateManager(new StaticAnalyzerServer(NullLogger.Instance, fileSystem), fileSystem, client);
        await manager.InitializeAsync();
        // CheckConfigurationAsync follows InitializeAsync, so the configuration is read once the
        // analyzer is up.
        await manager.CheckConfigurationAsync();
    }

    private StaticAnalysisManager CreateManager(StaticAnalyzerServer server, FileSystem fileSystem, StaticAnalyzerClient client = null)
    {
        // The settings file lives in the temporary folder, so Dispose deletes it with the rest.
        var settings = new UserSettings(NullLogger.Instance, Path.Combine(repository, "settings.json"))
        {
            StaticAnalyzerPath = AnalyzerPath,
            StaticAnalyzerPort = ApiServerFixture.FreePort(),
        };
        return new StaticAnalysisManager(NullLogger.Instance, settings, server, client, new StaticAnalysisCache(),
                                         new StaticAnalysisConfigProvider(new FakeGitService(Policies.CreateRegistry(), repository), fileSystem), fileSystem, () => actionBar);
    }

    /// <summary>
    /// Builds version JSON with key "0" that maps each version to a Windows x86_64 server URL (the
    /// address plus the version), then deserializes it into the collection type. By default the
    /// address is port 1 on the loopback address.
    /// </summary>
    private static StaticAnalyzerVersionCollection Versions(string outOfRange, string first, string second, string address = "http://127.0.0.1:1/") =>
        JsonSerializer.Deserialize<StaticAnalyzerVersionCollection>(JsonSerializer.Serialize(new Dictionary<string, object>
        {
            ["0"] = new[] { outOfRange, first, second }.ToDictionary(v => v, v => new { server = new { windows = new { x86_64 = address + v } } }),
        }));

    /// <summary>Answers one download with a zip holding the analyzer, whose content is the version asked for.</summary>
    private static async Task<string> ServeZipAsync(HttpListener listener, string content)
    {
        // Only the first request is served; the listener answers nothing after it.
        var context = await listener.GetContextAsync();
        // The entry writer and the archive are disposed before the response closes, so the whole
        // zip is written to the stream.
        using (var zip = new ZipArchive(context.Response.OutputStream, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry(StaticAnalyzerServer.ExecutableName).Open()))
        {
            writer.Write(content);
        }

        context.Response.Close();
        return context.Request.Url!.AbsolutePath.TrimStart('/');
    }

    /// <summary>In place of Visual Studio's info bar.</summary>
    private sealed class ActionBar : IStaticAnalysisActionBar
    {
        /// <summary>
        /// Counts ShowAsync calls; IsVisible is true after the first one.
        /// </summary>
        public int Shown { get; private set; }

        public bool FirstTime { get; set; }

        public LanguageEnumeration Language { get; set; }

        public bool IsVisible => Shown > 0;

        public Task ShowAsync()
        {
            Shown++;
            return Task.CompletedTask;
        }

        public void Close()
        {
        }
    }
}
