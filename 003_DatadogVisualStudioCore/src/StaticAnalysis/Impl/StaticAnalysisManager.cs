/*
 * Drives a local analyzer process through a server object, which owns the binary and process, and
 * a client that talks to it on the same port. InitializeAsync settles the path and port, installs
 * the binary when missing, and calls StartAsync, which waits for the analyzer to answer; IsReady
 * needs both that and IsInitialized. CheckConfigurationAsync turns the configuration file into
 * cached rules, and AnalyzeAsync sends those rules with the file text, both base64-encoded.
 * Configuration edits go through the client, are written back and reloaded. Message handlers run
 * through Run, which logs their failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using RestSharp;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl;

/// <summary>
/// Runs the static analyzer, keeps the rules of the configuration file in the cache and analyzes
/// files with them. Suppressing a rule for the solution, disabling analysis and changed analyzer
/// settings arrive as messages.
/// </summary>
public class StaticAnalysisManager : IStaticAnalysisManager, IDisposable
{
    /// <summary>
    /// StartAsync polls every 200 ms and throws once the waited count passes this. Counting 0, 200
    /// … 10000 gives 51 delays, about 10.2 s.
    /// </summary>
    private const int StartTimeoutMs = 10000;
    /// <summary>
    /// Range handed to the version collection when it picks a release to install.
    /// </summary>
    private static readonly Version MinSupportedVersion = new(0, 1, 0);
    private static readonly Version MaxSupportedVersion = new(1, 0, 0);

    private readonly ILogger logger;
    private readonly IUserSettings userSettings;
    private readonly IStaticAnalyzerServer server;
    private readonly IStaticAnalyzerClient client;
    private readonly IStaticAnalysisCache cache;
    private readonly IStaticAnalysisConfigProvider configProvider;
    private readonly IFileSystem fileSystem;
    /// <summary>
    /// A factory, so each onboarding offer gets its own bar.
    /// </summary>
    private readonly Func<IStaticAnalysisActionBar> actionBar;
    /// <summary>
    /// Kept only in memory: each language is offered at most once per manager, and offers can
    /// return after Visual Studio restarts.
    /// </summary>
    private readonly HashSet<LanguageEnumeration> onboardingOffered = new();
    /// <summary>
    /// Set when StartAsync succeeds; cleared by StopAsync and by KeepAliveAsync before it restarts
    /// the analyzer.
    /// </summary>
    private bool running;
    /// <summary>
    /// Path and write ticks of the last loaded configuration, null when there was none; a change in
    /// either makes CheckConfigurationAsync reload.
    /// </summary>
    private string configurationVersion;
    /// <summary>
    /// Base64 text of the loaded configuration, sent with every analysis request; null when there
    /// is no file.
    /// </summary>
    private string configuration;

    public StaticAnalysisManager(
        ILogger logger,
        IUserSettings userSettings,
        IStaticAnalyzerServer server,
        IStaticAnalyzerClient client,
        IStaticAnalysisCache cache,
        IStaticAnalysisConfigProvider configProvider,
        IFileSystem fileSystem,
        Func<IStaticAnalysisActionBar> actionBar)
    {
        this.logger = logger;
        this.userSettings = userSettings;
        this.server = server;
        this.client = client;
        this.cache = cache;
        this.configProvider = configProvider;
        this.fileSystem = fileSystem;
        this.actionBar = actionBar;

        // The messenger holds the manager weakly, so these handlers don't keep it alive; Dispose
        // also unregisters them explicitly.
        WeakReferenceMessenger.Default.Register<StaticAnalysisManager, SuppressRuleForSolutionMessage>(this, (manager, message) => manager.Run(() => manager.SuppressRuleAsync(message.RuleName)));
        WeakReferenceMessenger.Default.Register<StaticAnalysisManager, DisableStaticAnalysisMessage>(this, (manager, _) => manager.Run(manager.DisableAsync));
        WeakReferenceMessenger.Default.Register<StaticAnalysisManager, StaticAnalyzerSettingsMessage>(this, (manager, message) => manager.Run(() => manager.RestartAsync(message)));
    }

    public bool IsReady => IsInitialized && running;

    public bool IsInstalled => server.BinaryExists();

    public long CacheLastUpdateTime => cache.LastUpdateTime;

    public bool RulesLoaded => cache.Initialized;

    public bool IsInitialized { get; private set; }

    public bool HasRules => cache.RulesCount > 0;

    public int RulesCount => cache.RulesCount;

    /// <summary>
    /// Installs the analyzer when it is missing, starts it and marks the manager initialized; does
    /// nothing while static analysis is disabled.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (!userSettings.StaticAnalysisEnabled)
        {
            return;
        }

        // An empty setting puts the executable under the app data path's StaticAnalyzer folder.
        server.Path = string.IsNullOrEmpty(userSettings.StaticAnalyzerPath)
            ? System.IO.Path.Combine(fileSystem.GetAppDataPath(), "StaticAnalyzer", StaticAnalyzerServer.ExecutableName)
            : userSettings.StaticAnalyzerPath;
        // Server and client must share one port for the client to reach the process.
        server.Port = client.Port = userSettings.StaticAnalyzerPort ?? Consts.StaticAnalyzerDefaultPort;

        // With no binary, CheckForUpdatesAsync downloads one even when updates are disabled, since
        // its early return needs the binary to exist.
        if (!server.BinaryExists())
        {
            await CheckForUpdatesAsync();
        }

        server.EnsureBinaryExists();
        await StartAsync();
        // Set only after StartAsync returns, so any failure above leaves the manager
        // uninitialized, and EnsureReadyAsync tries the whole setup again.
        IsInitialized = true;
    }

    /// <summary>
    /// An analyzer already answering on the port is used as it is, and is not owned.
    /// </summary>
    public async Task StartAsync()
    {
        if (!await client.IsServerAvailableAsync())
        {
            server.Start();
            for (var waited = 0; !await client.IsServerAvailableAsync(); waited += 200)
            {
                // Checked only after a failed probe: the loop ends by answer, by timeout, or when
                // the server no longer counts as owned after Start.
                if (waited > StartTimeoutMs || !server.IsOwned)
                {
                    throw new StaticAnalyzerException($"The static analyzer did not start on port {server.Port}.");
                }

                await Task.Delay(200);
            }
        }

        running = true;
    }

    public async Task KeepAliveAsync()
    {
        // Does nothing before initialization. A failed restart throws to the caller with running
        // still false, so IsReady stays false until a later start succeeds.
        if (IsInitialized && !await client.IsServerAvailableAsync())
        {
            logger.LogWarning("The static analyzer stopped answering; restarting it.");
            running = false;
            await StartAsync();
        }
    }

    public async Task CheckForUpdatesAsync()
    {
        if (server.BinaryExists() && !userSettings.StaticAnalyzerUpdatesEnabled)
        {
            return;
        }

        using var download = new RestClient();
        var versions = await download.GetAsync<StaticAnalyzerVersionCollection>(new RestRequest(Consts.StaticAnalyzerRepository));
        await UpdateAsync(versions);
    }

    /// <summary>
    /// Installs the version the collection chooses when the installed one is older or missing, and
    /// restarts an owned analyzer. Returns whether it installed.
    /// </summary>
    public async Task<bool> UpdateAsync(StaticAnalyzerVersionCollection versions)
    {
        // Nothing is done without a supported release, or when the installed version is the same
        // or newer: installed 0.5.0 against latest 0.6.0 installs, 0.6.0 against 0.6.0 does not.
        if (!versions.TryGetLatestSupportedVersion(out var latest, MinSupportedVersion, MaxSupportedVersion)
            || (server.BinaryExists() && server.GetVersion() >= latest.Version))
        {
            return false;
        }

        var zip = fileSystem.GetTempFileName();
        using (var download = new RestClient())
        using (var source = await download.DownloadStreamAsync(new RestRequest(latest.Uri)))
        using (var target = fileSystem.OpenWrite(zip))
        {
            await source.CopyToAsync(target);
        }

        // Read before StopAsync. An analyzer this manager does not own is neither stopped nor
        // restarted.
        var restart = server.IsOwned;
        await StopAsync();
        // The old executable is removed first because extraction throws on a file that already
        // exists.
        fileSystem.TryDeleteFile(server.Path);
        await fileSystem.ExtractZipAsync(zip, fileSystem.GetDirectoryName(server.Path));
        fileSystem.TryDeleteFile(zip);
        if (restart)
        {
            await StartAsync();
        }

        logger.LogInformation("Installed static analyzer {Version}.", latest.Version);
        return true;
    }

    /// <summary>
    /// Loads the rules of the configuration's rulesets when the file appeared, changed or went away.
    /// </summary>
    public async Task CheckConfigurationAsync()
    {
        if (!IsReady)
        {
            return;
        }

        var file = await FindConfigurationAsync();
        // For example "C:\repo\config.yml|638400000000000000"; a move or a new write time gives a
        // different version.
        var version = file == null ? null : $"{file}|{fileSystem.GetFileLastWriteTime(file).Ticks}";
        // Skips only when the cache was filled before, so a cleared cache reloads even when the
        // version is unchanged.
        if (cache.Initialized && version == configurationVersion)
        {
            return;
        }

        var rules = new List<StaticAnalysisRule>();
        var current = file == null ? null : fileSystem.ReadAllText(file).ToBase64();
        if (current != null)
        {
            foreach (var name in await client.GetRulesetsAsync(current))
            {
                // A null ruleset, attribute set or rule list adds nothing.
                rules.AddRange((await client.GetRulesetAsync(name))?.Attributes?.Rules ?? new List<StaticAnalysisRule>());
            }
        }

        // The cache is replaced only after every fetch succeeds, so a client error above keeps the
        // old rules and version.
        cache.Clear();
        cache.Add(rules);
        configuration = current;
        configurationVersion = version;
        // Tells listeners to analyze again with the new rules, including when the file went away
        // and the cache is now empty.
        WeakReferenceMessenger.Default.Send(new RefreshCodeAnalysisMessage());
    }

    /// <summary>
    /// Offers, once per language, to create the configuration or to add the language's default
    /// rulesets that it lacks.
    /// </summary>
    public async Task OnboardingCheckAsync(LanguageEnumeration language)
    {
        try
        {
            // The language is not recorded on these early returns, so a later check can still
            // offer it.
            if (!IsReady || !SupportedLanguages.IsSupported(language) || IsExcluded(language) || onboardingOffered.Contains(language))
            {
                return;
            }

            var file = await FindConfigurationAsync();
            if (file != null)
            {
                var current = fileSystem.ReadAllText(file).ToBase64();
                // The analyzer decides whether this configuration can be onboarded at all.
                if (!await client.CanOnboardAsync(current))
                {
                    return;
                }

                var configured = await client.GetRulesetsAsync(current);
                // Nothing is offered when every default ruleset is already configured; All is also
                // true for an empty default list.
                if ((await client.GetDefaultRulesetsAsync(GetLanguageName(language))).All(configured.Contains))
                {
                    return;
                }
            }

            // Recorded before showing, so a failure in ShowAsync still counts the language as
            // offered. FirstTime tells the bar there is no file yet.
            onboardingOffered.Add(language);
            var bar = actionBar();
            bar.FirstTime = file == null;
            bar.Language = language;
            await bar.ShowAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to check static analysis onboarding for {Language}.", language);
        }
    }

    /// <summary>
    /// Adds the language's default rulesets to the configuration file, creating it when missing.
    /// </summary>
    public async Task OnboardAsync(LanguageEnumeration language)
    {
        var rulesets = await client.GetDefaultRulesetsAsync(GetLanguageName(language));
        // The client returns the whole new configuration in base64, which UpdateConfigurationAsync
        // decodes and writes.
        await UpdateConfigurationAsync(current => client.AddRulesetsAsync(new AddRulesetsRequest { Rulesets = rulesets, Configuration = current, Encoded = true }));
    }

    /// <summary>
    /// Adds the rule to the configuration's ignore list, creating the file when missing.
    /// </summary>
    public Task SuppressRuleAsync(string ruleName) =>
        UpdateConfigurationAsync(current => client.SuppressRuleAsync(new SuppressRuleRequest { Rule = ruleName, Configuration = current, Encoded = true }));

    public async Task<IReadOnlyCollection<StaticAnalysisViolation>> AnalyzeAsync(string fileName, string text, LanguageEnumeration language, string encoding, CancellationToken cancellationToken)
    {
        await EnsureReadyAsync();
        // A language with no cached rules is answered without calling the analyzer.
        var rules = cache.Get(language);
        if (rules.Count == 0)
        {
            return Array.Empty<StaticAnalysisViolation>();
        }

        // The configuration is null when no file was found and is sent as is.
        var request = new StaticAnalysisRequest(fileName: fileName, language: GetLanguageName(language), code: text.ToBase64(), encoding: encoding, configuration: configuration, rules: rules, options: new StaticAnalysisRequestOptions());
        var response = await client.AnalyzeAsync(request, cancellationToken);
        // Errors alongside results are only logged and the results are kept; errors with no
        // results throw.
        if (response.Errors?.Count > 0)
        {
            logger.LogWarning("Static analysis of '{FileName}' reported: {Errors}", fileName, string.Join("; ", response.Errors));
            if (!(response.Results?.Count > 0))
            {
                throw new StaticAnalysisException(string.Join("; ", response.Errors));
            }
        }

        var violations = new List<StaticAnalysisViolation>();
        foreach (var result in response.Results ?? new List<StaticAnalysisResult>())
        {
            // An id missing from the cache falls back to the raw id as the rule name and leaves
            // HelpLink null.
            var rule = cache.Get(language, result.RuleId);
            foreach (var violation in result.Violations ?? new List<StaticAnalysisViolation>())
            {
                violation.RuleName = rule?.Name ?? result.RuleId;
                violation.HelpLink = rule?.HelpLink;
                violations.Add(violation);
            }
        }

        return violations;
    }

    /// <summary>
    /// Gives null instead of throwing, and when the analyzer is not ready or the language is not analyzed.
    /// </summary>
    public async Task<IReadOnlyCollection<StaticAnalysisViolation>> TryAnalyzeAsync(string fileName, string text, LanguageEnumeration language, string encoding, CancellationToken cancellationToken)
    {
        if (!IsReady || !SupportedLanguages.IsSupported(language) || IsExcluded(language))
        {
            return null;
        }

        try
        {
            return await AnalyzeAsync(fileName, text, language, encoding, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Failed to analyze '{FileName}'.", fileName);
            return null;
        }
    }

    public async Task ExcludeLanguageAsync(LanguageEnumeration language)
    {
        // A null list, for example from a settings file storing null, is replaced before adding.
        userSettings.StaticAnalysisExcludedLanguages ??= new List<string>();
        if (!IsExcluded(language))
        {
            // Stored under the same ToString name that IsExcluded compares against.
            userSettings.StaticAnalysisExcludedLanguages.Add(language.ToString());
            await userSettings.SaveAsync();
        }
    }

    public async Task EnsureReadyAsync()
    {
        if (!IsInitialized)
        {
            await InitializeAsync();
        }
        else if (!running)
        {
            await StartAsync();
        }

        // InitializeAsync returns early while analysis is disabled, leaving IsInitialized false;
        // that case ends here.
        if (!IsReady)
        {
            throw new StaticAnalyzerException("Static analysis is disabled.");
        }
    }

    public bool IsAnalyzable(SolutionItemInfo info)
    {
        var language = LanguageUtils.ParseFromFileName(info?.FileName);
        return SupportedLanguages.IsSupported(language) && !IsExcluded(language) && cache.Contains(language);
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
        // Blocks on the asynchronous stop, since Dispose can't await.
        StopAsync().GetAwaiter().GetResult();
    }

    private async Task StopAsync()
    {
        // Cleared first, so IsReady is false from here on even when the analyzer isn't owned and
        // keeps running.
        running = false;
        if (server.IsOwned)
        {
            try
            {
                await client.ShutdownAsync();
            }
            catch (StaticAnalyzerException ex)
            {
                // A failed shutdown request is only logged; server.Stop below runs either way.
                logger.LogWarning(ex, "The static analyzer did not shut down; stopping it.");
            }

            server.Stop();
        }
    }

    private async Task UpdateConfigurationAsync(Func<string, Task<string>> update)
    {
        await EnsureReadyAsync();
        // With no file found, the provider names where to create one.
        var file = await FindConfigurationAsync() ?? await configProvider.CreateConfigurationFileNameAsync();
        // A missing file is sent as empty text, for the analyzer to build a configuration from.
        var updated = await update((fileSystem.FileExists(file) ? fileSystem.ReadAllText(file) : string.Empty).ToBase64());
        fileSystem.WriteAllText(file, updated.FromBase64());
        // Reloads the rules so the cache follows the file just written.
        await CheckConfigurationAsync();
    }

    /// <summary>
    /// Without an open repository there is no configuration file.
    /// </summary>
    private async Task<string> FindConfigurationAsync()
    {
        try
        {
            return await configProvider.GetConfigurationFileNameAsync();
        }
        catch (RepositoryNotFoundException)
        {
            return null;
        }
    }

    private async Task DisableAsync()
    {
        userSettings.StaticAnalysisEnabled = false;
        await userSettings.SaveAsync();
    }

    private async Task RestartAsync(StaticAnalyzerSettingsMessage message)
    {
        if (message.SettingsChanged || message.EnabledChanged)
        {
            await StopAsync();
            // Cleared so that when analysis was just disabled, InitializeAsync returns early and
            // the manager stays uninitialized; otherwise it re-reads path and port.
            IsInitialized = false;
            await InitializeAsync();
            await CheckConfigurationAsync();
        }
    }

    /// <summary>
    /// Messenger handlers are synchronous, so work starts here without being awaited; everything is
    /// caught because an exception escaping an async void method isn't returned to any caller.
    /// </summary>
    private async void Run(Func<Task> work)
    {
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Static analysis failed.");
        }
    }

    /// <summary>
    /// A null list excludes nothing; names must match exactly.
    /// </summary>
    private bool IsExcluded(LanguageEnumeration language) =>
        userSettings.StaticAnalysisExcludedLanguages?.Contains(language.ToString()) == true;

    /// <summary>
    /// A member named Python would give "python".
    /// </summary>
    private static string GetLanguageName(LanguageEnumeration language) => language.ToString().ToLowerInvariant();
}
