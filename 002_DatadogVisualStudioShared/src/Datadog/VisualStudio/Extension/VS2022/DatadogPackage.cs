/*
 * Loads in the background, fills the dependency-injection container through InitializeServices,
 * then on the main thread advises Visual Studio's events, starts the CodeLens pipe listener off
 * that thread, invokes the start-up commands by id, and finally sends PackageInitializedMessage.
 * The session context resolved from the container is the state shared with the
 * solution-persistence methods. QuerySaveSolutionProps reports whether it needs saving,
 * WriteSolutionProps copies its choices into the solution file's property bag and clears its dirty
 * flag, and ReadSolutionProps copies them back. Dispose unadvises the events, flags the session as
 * shutting down and flushes telemetry before the base disposal.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core;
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
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.StaticAnalysis.Impl;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Telemetry.Impl;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Extension.VS2022.Attributes;
using Datadog.VisualStudio.Extension.VS2022.Helpers;
using Datadog.VisualStudio.Shared.ActionBars;
using Datadog.VisualStudio.Shared.CodeLens;
using Datadog.VisualStudio.Shared.Commands;
using Datadog.VisualStudio.Shared.Editor.CodeInsights;
using Datadog.VisualStudio.Shared.Editor.Logs;
using Datadog.VisualStudio.Shared.Logger;
using Datadog.VisualStudio.Shared.Services;
using Datadog.VisualStudio.Shared.Views;
using Datadog.VisualStudio.Shared.Views.ToolWindows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TeamFoundation.Git.Extensibility;
using Polly.Registry;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using IPropertyBag = Microsoft.VisualStudio.OLE.Interop.IPropertyBag;
using IStream = Microsoft.VisualStudio.OLE.Interop.IStream;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Extension.VS2022;

/// <summary>
/// The package Visual Studio loads, in the background once its shell is up. It builds the container
/// of every service the extension resolves, registers the commands (the command table places them),
/// the tool windows and the options page, turns Visual Studio's events into the extension's
/// messages, listens for the CodeLens process, and runs the start-up commands: the job scheduler,
/// the static analyzer, the first-run setup and a link passed on the command line (/Datadog).
/// It keeps the solution's linked services, environment, timeframe, scope, group-by and filters in
/// the solution file (<see cref="IVsPersistSolutionProps"/>).
/// </summary>
[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
[InstalledProductRegistration(Vsix.Name, Vsix.Description, Vsix.Version)]
[ProvideMenuResource("Menus.ctmenu", 1)]
[Guid(PackageGuids.DatadogPackageString)]
[ProvideAutoLoad(VSConstants.UICONTEXT.ShellInitialized_string, PackageAutoLoadFlags.BackgroundLoad)]
[ProvideService(typeof(SToolkitServiceProvider<DatadogPackage>), IsAsyncQueryable = true)]
[ProvideToolWindow(typeof(MainToolWindow.MainToolWindowPane), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids80.SolutionExplorer)]
[ProvideToolWindow(typeof(CodeInsightsToolWindow.CodeInsightsToolWindowPane), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids80.ErrorList)]
[ProvideToolWindow(typeof(CodeInsightToolWindow.CodeInsightToolWindowPane), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids80.ErrorList)]
[ProvideToolWindow(typeof(ContinuousProfilerToolWindowPane), Style = VsDockStyle.Tabbed, Window = ToolWindowGuids80.SolutionExplorer)]
[ProvideToolWindow(typeof(ProfilingToolWindow.ProfilingToolWindowPane), Style = VsDockStyle.MDI, MultiInstances = true)]
[ProvideOptionPage(typeof(UserSettingsPage), Vsix.Name, "General", 0, 0, true)]
[ProvideAppCommandLine(CommandLineOptionsCommand.CommandLineOptionName, typeof(DatadogPackage), Arguments = "1", DemandLoad = 1)]
[ProvideSolutionProperties(SolutionPropertiesKey)]
public sealed class DatadogPackage : DIToolkitPackage<DatadogPackage>, IVsPersistSolutionProps
{
    /// <summary>
    /// The solution file's section that holds the solution's linked services, as the property
    /// <see cref="ServicesProperty"/>: "name;name", and beside them the toolbar's choices.
    /// </summary>
    private const string SolutionPropertiesKey = "DatadogLinkedServices";

    /// <summary>
    /// Names of the values inside that section. WriteSolutionProps and ReadSolutionProps must use
    /// the same names: a property written under one name and read under another counts as absent,
    /// so the session keeps its own value, or for the services becomes an empty list.
    /// </summary>
    private const string ServicesProperty = "Services";
    private const string EnvironmentSlugProperty = "EnvironmentSlug";
    private const string EnvironmentNameProperty = "EnvironmentName";
    private const string TimeframeProperty = "Timeframe";
    private const string ScopeProperty = "Scope";
    private const string GroupByProperty = "GroupBy";
    private const string FiltersProperty = "Filters";

    /// <summary>
    /// Run at load, in this order: InitializeJobScheduler, InitializeStaticAnalyzer,
    /// FirstTimeInstallation, CommandLineOptions.
    /// </summary>
    private static readonly int[] StartupCommands = { PackageIds.InitializeJobSchedulerCommand, PackageIds.InitializeStaticAnalyzerCommand, PackageIds.FirstTimeInstallationCommand, PackageIds.CommandLineOptionsCommand };

    /// <summary>
    /// Fetched at the top of InitializeAsync; the container's IGitExt3 registration returns
    /// whatever this field holds when that service is first resolved.
    /// </summary>
    private IGitExt3 git;
    private VisualStudioEvents events;
    /// <summary>
    /// The container, set in InitializeAsync; Dispose reads it with null-conditional calls, so a
    /// package disposed before that assignment still disposes.
    /// </summary>
    private IToolkitServiceProvider<DatadogPackage> services;

    /// <summary>
    /// The order matters: the Git field is filled before the base initialization, services are
    /// resolved only after the switch to the main thread, the document and user managers exist
    /// before any message is sent, and PackageInitializedMessage goes out last.
    /// </summary>
    protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
    {
        git = (IGitExt3)await GetServiceAsync(typeof(IGitExt3));
        await base.InitializeAsync(cancellationToken, progress);

        CodeInsightsToolWindow.Initialize(this);
        CodeInsightToolWindow.Initialize(this);
        ProfilingToolWindow.Initialize(this);
        ContinuousProfilerToolWindow.Initialize(this);
        MainToolWindow.Initialize(this);

        // From here on the code runs on the UI thread; the services fetched below come from the
        // package's SToolkitServiceProvider, which the ProvideService attribute declares.
        await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        services = (IToolkitServiceProvider<DatadogPackage>)await GetServiceAsync(typeof(SToolkitServiceProvider<DatadogPackage>));
        // Loaded before any view or action bar is resolved, including the sign-in bar shown
        // further down, and given the container's ILogger.
        XamlResourceHelper.LoadXamlResourceDictionaries(services.GetRequiredService<ILogger>());

        // Created now so they receive the document, sign-in request and start-up messages from the start.
        services.GetRequiredService<IDocumentManager>();
        services.GetRequiredService<IUserManager>();
        // Advising subscribes to solution, running-document and IntelliSense events, and it
        // finishes before the start-up commands run, so events raised during them already become
        // messages.
        events = new VisualStudioEvents();
        await events.AdviseAsync(this);
        // Runs on the thread pool so the accept loop never holds the UI thread; DisposalToken ends
        // the loop when the package is disposed, and Forget leaves the task unawaited so
        // initialization continues at once.
        Task.Run(() => CodeLensConnectionHandler.StartListeningAsync(DisposalToken)).Forget();

        var commandService = (OleMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
        // Each id is looked up in the package's command set and invoked in the array's order; an
        // id without a registered command gives null and is skipped, so the remaining commands
        // still run.
        foreach (var id in StartupCommands)
        {
            commandService.FindCommand(new CommandID(PackageGuids.DatadogPackage, id))?.Invoke();
        }

        var userSettings = services.GetRequiredService<IUserSettings>();
        // The sign-in bar appears only when the user has not turned off the sign-in message and no
        // one is signed in; ShowAsync is not awaited.
        if (!userSettings.DoNotShowSignInMessage && !services.GetRequiredService<ISessionContext>().IsSignedIn)
        {
            services.GetRequiredService<ISignInActionBar>().ShowAsync().Forget();
        }

        // A solution that opened before the events were advised raised no OnAfterOpenSolution
        // here, so its opening is sent by hand; a solution opened later comes through
        // VisualStudioEvents.
        if (await services.GetRequiredService<IVisualStudioService>().IsSolutionOpenAsync())
        {
            WeakReferenceMessenger.Default.Send(new SolutionChangedMessage(true));
        }

        // Sent last, once the start-up commands have been invoked and any open solution announced.
        WeakReferenceMessenger.Default.Send(new PackageInitializedMessage());
    }

    /// <summary>
    /// Registrations only: nothing here is created until it is first resolved, except the policy
    /// registry. Singletons are shared for the package's lifetime, and transients give a new
    /// instance on each resolution.
    /// </summary>
    protected override void InitializeServices(IServiceCollection services)
    {
        // Logging: Microsoft.Extensions.Logging loggers writing to the Datadog output pane.
        services.AddSingleton<Shared.Services.Logger>();
        // Both interfaces forward to the one Logger singleton, so writes through either reach the
        // same instance.
        services.AddSingleton<Core.Services.ILogger>(provider => provider.GetRequiredService<Shared.Services.Logger>());
        services.AddSingleton<ILoggerOutput>(provider => provider.GetRequiredService<Shared.Services.Logger>());
        services.AddSingleton<ILoggerTimer, LoggerTimer>();
        services.AddLogging(logging => logging.Services.AddSingleton<ILoggerProvider, OutputWindowLoggerProvider>());
        // The ILogger injected everywhere is a single logger created from the factory with the
        // category Vsix.Name; the provider registered above routes it to the output pane.
        services.AddSingleton<ILogger>(provider => provider.GetRequiredService<ILoggerFactory>().CreateLogger(Vsix.Name));

        // Visual Studio.
        services.AddSingleton(_ => git);
        services.AddSingleton<IDispatcher, MainThreadDispatcher>();
        services.AddSingleton<INavigator, Navigator>();
        services.AddSingleton<IVisualStudioService, VisualStudioService>();
        services.AddSingleton<IViewFactory>(provider => new ViewFactory(provider));
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<IGitService, GitService>();
        services.AddSingleton<ISourceLocator, SourceLocator>();
        services.AddSingleton<ISymbolLocator, SymbolLocator>();
        services.AddSingleton<ISymbolResolver, SymbolResolver>();

        // Core services.
        services.AddSingleton<IReadOnlyPolicyRegistry<string>>(Policies.CreateRegistry());
        services.AddSingleton<IUserSettings, UserSettings>();
        services.AddSingleton<ISessionContext, SessionContext>();
        services.AddSingleton<ICredentialStore, CredentialStore>();
        services.AddSingleton<IUserManager, UserManager>();
        services.AddSingleton<IDatadogClientFactory, DatadogClientFactory>();
        services.AddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<IClipboardService, ClipboardService>();
        services.AddSingleton<IDismissedInsightsService, DismissedInsightsService>();
        services.AddSingleton<ISolutionManager, ServiceManager>();
        services.AddSingleton<IDocumentManager, DocumentManager>();
        services.AddSingleton<IOpenFileManager, OpenFileManager>();
        services.AddSingleton<ICodeInsightsManager, CodeInsightsManager>();
        services.AddSingleton<ICodeInsightsMapper, CodeInsightMapper>();
        services.AddSingleton<ICodeInsightsProvider, CodeInsightsProvider>();
        services.AddSingleton<ITargetMapper, TargetMapper>();
        services.AddSingleton<IStackTraceMapper, StackTraceMapper>();
        services.AddSingleton<IStaticAnalysisConfigProvider, StaticAnalysisConfigProvider>();
        services.AddSingleton<IStaticAnalysisCache, StaticAnalysisCache>();
        services.AddSingleton<IStaticAnalyzerServer, StaticAnalyzerServer>();
        services.AddSingleton<IStaticAnalyzerClient, StaticAnalyzerClient>();
        services.AddSingleton<IStaticAnalysisManager, StaticAnalysisManager>();
        services.AddSingleton<ITelemetryEventGenerator, TelemetryEventGenerator>();
        services.AddSingleton<ITelemetryClient, TelemetryClient>();
        // The scheduler's job factory is itself a singleton, while the jobs it creates are
        // transient, so each request gets a fresh job.
        services.AddSingleton<Quartz.Spi.IJobFactory, JobFactory>();
        services.AddSingleton<IJobScheduler, JobScheduler>();
        services.AddTransient<ILogsService, LogsService>();

        // Jobs, created by the scheduler's job factory.
        services.AddTransient<StatusBarJob>();
        services.AddTransient<TelemetryKeepAliveJob>();
        services.AddTransient<StaticAnalyzerKeepAliveJob>();
        services.AddTransient<CheckConfigurationJob>();
        services.AddTransient<GetCodeInsightsJob>();
        services.AddTransient<CheckForUpdatesJob>();
        services.AddTransient<CleanupDismissedInsightsJob>();

        // View models: one for each tool window, new ones for dialogs and adornments.
        services.AddSingleton<IMainViewModel, MainViewModel>();
        services.AddSingleton<ICodeInsightsViewModel, CodeInsightsViewModel>();
        services.AddSingleton<IContinuousProfilerViewModel, ContinuousProfilerViewModel>();
        services.AddSingleton<IStatusBarViewModel, StatusBarViewModel>();
        services.AddSingleton<IOpenCodeInsightViewModel, OpenCodeInsightViewModel>();
        services.AddSingleton<UserSettingsViewModel>();
        services.AddTransient<IAddCodeInsightViewModel, AddCodeInsightViewModel>();
        services.AddTransient<LinkedServicesViewModel>();
        services.AddTransient<ProfilingViewModel>();
        services.AddTransient<CodeInsightsAdornmentViewModel>();
        services.AddTransient<LogPatternsAdornmentViewModel>();
        services.AddTransient<LogInsightAdornmentViewModel>();

        // Views: the tool-window contents and the options page once, dialogs new each time.
        services.AddSingleton<ICodeInsightsView, CodeInsightsView>();
        services.AddSingleton<IMainView, MainView>();
        services.AddSingleton<IContinuousProfilerView, ContinuousProfilerView>();
        services.AddSingleton<UserSettingsView>();
        services.AddTransient<IOpenCodeInsightView, OpenCodeInsightView>();
        services.AddTransient<IProfilingView, ProfilingView>();
        services.AddTransient<IStatusBarView, StatusBarView>();
        services.AddTransient<IAddCodeInsightView, AddCodeInsightView>();
        services.AddTransient<ILinkedServicesView, LinkedServicesView>();
        services.AddTransient<ISelectSymbolView, SelectSymbolView>();
        services.AddTransient<IAuthenticationView, AuthenticationView>();
        services.AddTransient<ICloneRepositoryView, CloneRepositoryView>();
        services.AddTransient<IOpenFileVersionView, OpenFileVersionView>();
        services.AddTransient<IOpenFilePendingChangesView, OpenFilePendingChangesView>();

        // Action bars and editor taggers (one tagger for each text buffer).
        services.AddTransient<ITelemetryActionBar, TelemetryActionBar>();
        // A singleton delegate bound to the provider's GetRequiredService, so each call yields a
        // new transient telemetry action bar; the static-analysis bar below uses the same pattern.
        services.AddSingleton<Func<ITelemetryActionBar>>(provider => provider.GetRequiredService<ITelemetryActionBar>);
        services.AddTransient<ISignInActionBar, SignInActionBar>();
        services.AddTransient<IStaticAnalysisActionBar, StaticAnalysisActionBar>();
        services.AddSingleton<Func<IStaticAnalysisActionBar>>(provider => provider.GetRequiredService<IStaticAnalysisActionBar>);
        services.AddTransient<ICodeInsightsTagger, CodeInsightsTagger>();
        services.AddTransient<ILogsTagger, LogsTagger>();

        // Commands that keep state between runs.
        services.AddSingleton<Shared.Commands.ScanSolutionCommand>();
        services.AddSingleton<Shared.Commands.SetGroupByCommand>();
    }

    /// <summary>
    /// The solution has properties while it has linked services or a choice other than the
    /// session's unset or default one, dirty while the session is.
    /// </summary>
    public int QuerySaveSolutionProps(IVsHierarchy pHierarchy, VSQUERYSAVESLNPROPS[] pqsspSave)
    {
        // A non-null hierarchy means Visual Studio is asking about a project, which has nothing
        // here. For the solution, a dirty session asks for a save. Otherwise, linked services or
        // any changed choice mean the solution has properties but none are dirty, and with neither
        // it has none. A null Services counts as none, because the lifted comparison of null with
        // 0 is false. Example: one linked service with IsDirty false gives QSP_HasNoDirtyProps.
        var session = services.GetRequiredService<ISessionContext>();
        pqsspSave[0] = pHierarchy != null ? VSQUERYSAVESLNPROPS.QSP_HasNoProps
            : session.IsDirty ? VSQUERYSAVESLNPROPS.QSP_HasDirtyProps
            : session.Services?.Count > 0 || HasChoices(session) ? VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps
            : VSQUERYSAVESLNPROPS.QSP_HasNoProps;
        return VSConstants.S_OK;
    }

    /// <summary>
    /// True as soon as any one choice differs from its unset or default value, such as a chosen
    /// environment with everything else left alone.
    /// </summary>
    private static bool HasChoices(ISessionContext session) =>
        session.Environment != null || session.Timeframe != null || session.CodeInsightsScope != CodeInsightScope.None
        || session.CodeInsightsGroupBy != Consts.DefaultCodeInsightsGroupBy || session.CodeInsightsExclusionList != CodeInsightsExclusionList.Default;

    /// <summary>
    /// Saved in the solution's pre-load section, so the values are read into the session before
    /// the solution's opening is sent on (SolutionChangedMessage).
    /// </summary>
    public int SaveSolutionProps(IVsHierarchy pHierarchy, IVsSolutionPersistence pPersistence) =>
        pHierarchy == null ? pPersistence.SavePackageSolutionProps(1, null, this, SolutionPropertiesKey) : VSConstants.S_OK;

    /// <summary>
    /// Writes each property the session holds and then clears IsDirty, so the next
    /// QuerySaveSolutionProps reports the properties as not dirty until the session changes again.
    /// </summary>
    public int WriteSolutionProps(IVsHierarchy pHierarchy, string pszKey, IPropertyBag pPropBag)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        var session = services.GetRequiredService<ISessionContext>();
        // Services ["web", "api"] are written as "web;api"; with no services an empty string is
        // written, which ReadSolutionProps turns back into an empty list.
        Write(ServicesProperty, string.Join(";", session.Services ?? []));
        Write(EnvironmentSlugProperty, session.Environment?.Slug);
        Write(EnvironmentNameProperty, session.Environment?.Name);
        Write(TimeframeProperty, session.Timeframe?.Token);
        // Enum values are saved by name through ToString, the form Enum.TryParse reads back.
        Write(ScopeProperty, session.CodeInsightsScope.ToString());
        Write(GroupByProperty, session.CodeInsightsGroupBy);
        Write(FiltersProperty, session.CodeInsightsExclusionList.ToString());
        session.IsDirty = false;
        return VSConstants.S_OK;

        // A value the session does not hold is left out.
        void Write(string property, object value)
        {
            if (value != null)
            {
                pPropBag.Write(property, ref value);
            }
        }
    }

    /// <summary>
    /// Every property is optional, and fPreLoad, the key and the project arguments are not
    /// consulted; each value is checked on its own, so one bad value does not stop the others.
    /// </summary>
    public int ReadSolutionProps(IVsHierarchy pHierarchy, string pszProjectName, string pszProjectMk, string pszKey, int fPreLoad, IPropertyBag pPropBag)
    {
        ThreadHelper.ThrowIfNotOnUIThread();
        var session = services.GetRequiredService<ISessionContext>();
        // The services list is always replaced: a missing property gives an empty list, and empty
        // entries are dropped, so "web;;api" gives ["web", "api"].
        session.Services = (Read(ServicesProperty) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        // A value that is absent or does not parse leaves the session's own. Nothing is sent: the
        // solution's opening, sent after this, refreshes the insights with them, and the combos
        // show them when next polled.
        if (Read(EnvironmentSlugProperty) is { Length: > 0 } slug && Read(EnvironmentNameProperty) is { Length: > 0 } name)
        {
            // Reached only when both slug and name are non-empty; either one alone leaves the
            // session's environment as it was.
            session.Environment = new HostEnvironment(name, slug, false);
        }

        // Parses the token that WriteSolutionProps wrote from Timeframe.Token.
        if (Timeframe.TryParse(Read(TimeframeProperty), out var timeframe))
        {
            session.Timeframe = timeframe;
        }

        // Enum.TryParse returns false for a null value; this overload matches names
        // case-sensitively and also accepts a numeric string.
        if (Enum.TryParse(Read(ScopeProperty), out CodeInsightScope scope))
        {
            session.CodeInsightsScope = scope;
        }

        // A group-by is kept only when it is a key of Consts.GroupByOptions, so a value no longer
        // offered is ignored.
        if (Read(GroupByProperty) is { } groupBy && Consts.GroupByOptions.ContainsKey(groupBy))
        {
            session.CodeInsightsGroupBy = groupBy;
        }

        if (Enum.TryParse(Read(FiltersProperty), out CodeInsightsExclusionList filters))
        {
            session.CodeInsightsExclusionList = filters;
        }

        return VSConstants.S_OK;

        string Read(string property)
        {
            // Anything other than a string comes back as null, which the checks above treat as
            // absent.
            pPropBag.Read(property, out var value, null, 0, null);
            return value as string;
        }
    }

    /// <summary>
    /// A failed project load needs nothing from this package, so it returns success without acting.
    /// </summary>
    public int OnProjectLoadFailure(IVsHierarchy pStubHierarchy, string pszProjectName, string pszProjectMk, string pszKey) => VSConstants.S_OK;

    // The package keeps no user options (.suo).
    public int SaveUserOptions(IVsSolutionPersistence pPersistence) => VSConstants.S_OK;

    public int LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts) => VSConstants.S_OK;

    public int WriteUserOptions(IStream pOptionsStream, string pszKey) => VSConstants.S_OK;

    public int ReadUserOptions(IStream pOptionsStream, string pszKey) => VSConstants.S_OK;

    /// <summary>
    /// Runs on the UI thread, which events.Dispose also asserts; unadvising comes first, so no
    /// Visual Studio event becomes a message while the rest shuts down.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            events?.Dispose();

            // Visual Studio is closing: background refreshes stop, and the telemetry session ends
            // with what it still holds sent, waiting two seconds at most.
            if (services?.GetService<ISessionContext>() is SessionContext session)
            {
                // The flag is set through the concrete SessionContext type; an ISessionContext of
                // another type is left untouched.
                session.IsShuttingDown = true;
            }

            if (services?.GetService<ITelemetryClient>() is { } telemetry)
            {
                telemetry.StopSession();
                // Task.WhenAny finishes with whichever task ends first and does not rethrow a
                // faulted flush; JoinableTaskFactory.Run blocks this thread until then, so closing
                // waits up to 2000 ms.
                JoinableTaskFactory.Run(() => Task.WhenAny(telemetry.FlushAsync(), Task.Delay(2000)));
            }
        }

        // Base disposal comes last, after the container has been used above.
        base.Dispose(disposing);
    }
}
