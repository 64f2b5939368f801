/*
 * Sets up the shared world of the insights tests. That world is a temporary repository holding two
 * fifty-line shop files in one commit, plus an API server fixture fed a copy of the example data
 * that names that commit. On top of these sits a service provider joining core services with fakes
 * for the editor, git, symbols and sources. Test classes in the collection share one fixture and
 * run without parallelism. Each test builds its own signed-in provider with CreateServicesAsync
 * and polls for results with WaitUntilAsync.
 */
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.CodeInsights.Impl;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Logs;
using Datadog.VisualStudio.Core.Logs.Impl;
using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Managers.Impl;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Scheduler.Impl;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Telemetry.Impl;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using LibGit2Sharp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Polly.Registry;
using Quartz.Spi;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>
/// Run apart from the other tests, whose sign-in and settings messages would reach these services through the
/// shared messenger.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class InsightsCollection : ICollectionFixture<InsightsFixture>
{
    public const string Name = "Insights";
}

/// <summary>
/// The web API stand-in with the example data, and the solution's git repository that data speaks of: the shop's
/// files at one commit, which the example's newest error names in place of its own.
/// </summary>
public class InsightsFixture() : ApiServerFixture(CreateRepositoryAndData(out repositoryPath))
{
    /// <summary>
    /// Static because it is filled through the out parameter while the base constructor's argument
    /// is evaluated, before the instance exists. Every instance therefore reads the path of the
    /// most recently built repository.
    /// </summary>
    private static string repositoryPath;

    public string RepositoryPath => repositoryPath;

    public string OrderService => Path.Combine(RepositoryPath, "src", "Shop", "Orders", "OrderService.cs");

    /// <summary>
    /// Core's services joined as the package joins them, signed in to the stand-in, with the shop's solution open,
    /// the production environment chosen and the job scheduler started; Visual Studio's part is played by the fakes.
    /// </summary>
    public async Task<ServiceProvider> CreateServicesAsync()
    {
        // The same store goes into the container and into SignInAsync below, so the tokens the
        // sign-in saves are in the store the resolved services use.
        var credentials = new MemoryCredentialStore();
        var policies = Policies.CreateRegistry();
        var settings = CreateSettings();
        settings.SendUsageStatistics = false;
        // Within one provider, the singletons give every consumer the same settings, session,
        // scheduler and managers. The view models registered as transient are new on each
        // resolution. A new provider is built per call, so no container state passes between
        // tests.
        var services = new ServiceCollection()
            .AddSingleton<Microsoft.Extensions.Logging.ILogger>(NullLogger.Instance)
            .AddSingleton<Services.ILogger, NullOutputLogger>()
            .AddSingleton<IUserSettings>(settings)
            .AddSingleton<ICredentialStore>(credentials)
            .AddSingleton<IReadOnlyPolicyRegistry<string>>(policies)
            .AddSingleton<ISessionContext, SessionContext>()
            .AddSingleton<IDatadogClientFactory, DatadogClientFactory>()
            .AddSingleton<ITelemetryEventGenerator, TelemetryEventGenerator>()
            .AddSingleton<ITelemetryClient, TelemetryClient>()
            .AddSingleton<IJobFactory, JobFactory>()
            .AddSingleton<IJobScheduler, JobScheduler>()
            .AddTransient<GetCodeInsightsJob>()
            .AddTransient<CleanupDismissedInsightsJob>()
            .AddSingleton<IFileSystem, FileSystem>()
            .AddSingleton<IDismissedInsightsService, DismissedInsightsService>()
            .AddSingleton<IVisualStudioService>(new FakeVisualStudio(RepositoryPath))
            .AddSingleton<IGitService>(new FakeGitService(policies, RepositoryPath))
            .AddSingleton<ISymbolLocator>(new FakeSymbolLocator("OrderService.PlaceOrder", "OrderService.ValidateCart"))
            .AddSingleton<ISourceLocator, FakeSourceLocator>()
            .AddSingleton<IDispatcher, InlineDispatcher>()
            .AddSingleton<INavigator, FakeNavigator>()
            .AddSingleton<IClipboardService, FakeClipboard>()
            .AddSingleton<IDialogService, FakeDialogService>()
            .AddSingleton<ITargetMapper, TargetMapper>()
            .AddSingleton<IStackTraceMapper, StackTraceMapper>()
            .AddSingleton<ICodeInsightsMapper, CodeInsightMapper>()
            .AddSingleton<ICodeInsightsProvider, CodeInsightsProvider>()
            .AddSingleton<ICodeInsightsManager, CodeInsightsManager>()
            .AddSingleton<IDocumentManager, DocumentManager>()
            .AddSingleton<ISolutionManager, ServiceManager>()
            .AddSingleton<ILogsService, LogsService>()
            .AddSingleton<MainViewModel>()
            .AddSingleton<CodeInsightsViewModel>()
            .AddTransient<OpenCodeInsightViewModel>()
            .AddTransient<AddCodeInsightViewModel>()
            .AddTransient<LinkedServicesViewModel>()
            .AddTransient<StatusBarViewModel>()
            .AddTransient<ContinuousProfilerViewModel>()
            .AddTransient<ProfilingViewModel>()
            .AddTransient<CodeInsightsAdornmentViewModel>()
            .AddTransient<LogPatternsAdornmentViewModel>()
            .AddTransient<LogInsightAdornmentViewModel>()
            .BuildServiceProvider();

        await SignInAsync(services.GetRequiredService<IDatadogClientFactory>(), credentials);

        var session = services.GetRequiredService<ISessionContext>();
        ((SessionContext)session).Receive(new SolutionChangedMessage(true));
        session.Environment = new HostEnvironment("prod", "prod", true);
        session.Timeframe = Timeframe.Default();
        // Started last, after sign-in, solution, environment and timeframe are set, so scheduled
        // jobs find them in place.
        await services.GetRequiredService<IJobScheduler>().StartAsync();
        return services;
    }

    /// <summary>
    /// Checks the condition before each 100 ms delay and fails once 30000 ms of delays have passed.
    /// A condition already true returns at once; one that stays false is checked 301 times before
    /// the assertion fails. Only the delays are counted, so slow conditions lengthen the real wait.
    /// </summary>
    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (var wait = 0; !condition(); wait += 100)
        {
            Assert.True(wait < 30000, "Timed out.");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Runs as the base constructor argument, before the fixture has an instance to store the path
    /// in, so the path leaves through the out parameter.
    /// </summary>
    private static string CreateRepositoryAndData(out string path)
    {
        path = Directory.CreateTempSubdirectory("shop-").FullName;
        foreach (var file in new[] { "src/Shop/Orders/OrderService.cs", "src/Shop/Payments/PaymentStore.cs" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(path, file)));
            File.WriteAllLines(Path.Combine(path, file), Enumerable.Range(1, 50).Select(line => $"// {file}:{line}"));
        }

        Repository.Init(path);
        using var repository = new Repository(path);
        Commands.Stage(repository, "*");
        var author = new Signature("Dev", "dev@example.com", DateTimeOffset.Now);
        var commit = repository.Commit("Shop", author, author);
        // Only the remote's URL is set; nothing is fetched.
        repository.Network.Remotes.Add("origin", "https://github.com/acme/shop.git");

        var data = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data.json");
        // The example data's commit text is replaced everywhere by this commit's full SHA, so the
        // data speaks of a commit that exists here. The copy lives outside the repository's
        // working tree.
        File.WriteAllText(data, File.ReadAllText(ExampleDataFile).Replace("4f2a9c1", commit.Sha));
        return data;
    }
}
