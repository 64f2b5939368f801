/*
 * Drives the view for one code insight: after sign-in it resolves the account, loads the insight
 * by id and opens a recently used solution whose git remote matches the insight's repository. It
 * then works out which targets and stack-trace frames can be navigated inside Visual Studio, and
 * enables or disables the bound commands to match. CodeInsight, SelectedFrame and
 * CanExecuteGoToFrame are the shared state that the commands read and the message handlers
 * refresh. CodeInsightId and OrganizationId must be set before InitializeAsync runs. Sign-in,
 * solution-open and IntelliSense-finished messages each trigger another pass over that state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Polly;

namespace Datadog.VisualStudio.Core.ViewModels.Impl
{
    public partial class OpenCodeInsightViewModel : ObservableRecipient, IOpenCodeInsightViewModel, IDisposable,
        IRecipient<UserSignInMessage>,
        IRecipient<SolutionChangedMessage>,
        IRecipient<IntellisenseProgressChangedMessage>
    {
        /// <summary>
        /// Screen name sent with every telemetry action recorded here.
        /// </summary>
        private const string ViewName = "Code Insight";
        private const string MemberRegexPattern = @"([A-Za-z0-9<>_`]+\.)*((.ctor|[A-Za-z0-9<>_\[,\]])+\(.*?\))";
        /// <summary>
        /// Compiled once and shared by all instances, because it is run on every frame after each
        /// IntelliSense pass.
        /// </summary>
        private static readonly Regex MemberRegex = new(MemberRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private bool disposed;

        /// <summary>
        /// Replacing the insight re-evaluates the target and Datadog commands, so they follow
        /// sign-out clearing it or a reload filling it.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GoToTargetCommand)), NotifyCanExecuteChangedFor(nameof(NavigateToDatadogCommand))]
        private CodeInsight codeInsight;

        [ObservableProperty]
        private string errorMessage;

        [ObservableProperty]
        private StackTraceFrame selectedFrame;

        /// <summary>
        /// Busy and signed-in both feed CanSignIn, so each change must refresh the sign-in button.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SignInCommand))]
        private bool isBusy;

        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SignInCommand))]
        private bool isSignedIn;

        /// <summary>
        /// Holds the result of the last EnsureCanGoToFrameAsync check for SelectedFrame;
        /// GoToFrameCommand reads it as its CanExecute.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(GoToFrameCommand))]
        private bool canExecuteGoToFrame;

        private readonly ILogger logger;
        private readonly IGitService git;
        private readonly INavigator navigator;
        private readonly IDispatcher dispatcher;
        private readonly IFileSystem fileSystem;
        private readonly ISessionContext session;
        private readonly IUserSettings userSettings;
        private readonly ITelemetryClient telemetry;
        private readonly IClipboardService clipboard;
        private readonly ISymbolLocator symbolLocator;
        private readonly ISourceLocator sourceLocator;
        private readonly ITargetMapper targetMapper;
        private readonly IVisualStudioService visualStudio;
        private readonly ICodeInsightsManager codeInsightsManager;

        public OpenCodeInsightViewModel(
            ILogger logger,
            IGitService git,
            INavigator navigator,
            IDispatcher dispatcher,
            IFileSystem fileSystem,
            ISessionContext session,
            ITelemetryClient telemetry,
            IUserSettings userSettings,
            IClipboardService clipboard,
            ISymbolLocator symbolLocator,
            ISourceLocator sourceLocator,
            IVisualStudioService visualStudio,
            ICodeInsightsManager codeInsightsManager,
            ITargetMapper targetMapper)
        {
            this.git = git;
            this.logger = logger;
            this.session = session;
            this.navigator = navigator;
            this.clipboard = clipboard;
            this.dispatcher = dispatcher;
            this.fileSystem = fileSystem;
            this.visualStudio = visualStudio;
            this.userSettings = userSettings;
            this.symbolLocator = symbolLocator;
            this.sourceLocator = sourceLocator;
            this.telemetry = telemetry;
            this.codeInsightsManager = codeInsightsManager;
            this.targetMapper = targetMapper;

            // Activating the recipient registers this instance for the three message types it
            // implements; Dispose undoes this.
            IsActive = true;
            // Starts from the session's sign-in state so the sign-in command is correct before any
            // message arrives.
            IsSignedIn = session.IsSignedIn;
        }

        /// <summary>
        /// Id passed to the insights manager when InitializeAsync loads the insight.
        /// </summary>
        public string CodeInsightId { get; set; }

        /// <summary>
        /// Preferred organization; it is matched case-insensitively against the stored accounts
        /// before the default account id is tried.
        /// </summary>
        public string OrganizationId { get; set; }

        [ObservableProperty]
        private string organizationName;

        /// <summary>
        /// Sign-in is offered only while signed out and while no load is in progress.
        /// </summary>
        private bool CanSignIn()
        {
            return !IsBusy && !IsSignedIn;
        }

        [RelayCommand(CanExecute = nameof(CanSignIn))]
        private void SignIn()
        {
            // Only requests sign-in; the outcome comes back as a UserSignInMessage.
            Messenger.Send(new SignInRequestMessage());
        }

        private bool CanNavigateToDatadog(string path)
        {
            return !string.IsNullOrEmpty(path);
        }

        /// <summary>
        /// Unlike the other navigation commands, this one records no telemetry action.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanNavigateToDatadog))]
        private void NavigateToDatadog(string path)
        {
            try
            {
                navigator.TryNavigateToDatadog(path);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to Datadog.");
            }
        }

        /// <summary>
        /// The command stays disabled for a null target or one without a service name.
        /// </summary>
        private bool CanNavigateToService(CodeInsightTarget target)
        {
            return !string.IsNullOrEmpty(target?.Service);
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToService))]
        private void NavigateToService(CodeInsightTarget target)
        {
            try
            {
                navigator.TryNavigateToService(target?.Service);
                telemetry.AddAction("GoToService", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to service.");
            }
        }

        private bool CanNavigateToReference(string path)
        {
            return !string.IsNullOrEmpty(path);
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToReference))]
        private void NavigateToReference(string path)
        {
            try
            {
                navigator.TryNavigateToDatadog(path);
                telemetry.AddAction("GoToReference", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to reference.");
            }
        }

        /// <summary>
        /// A null target yields false, so the command starts disabled until a target is bound.
        /// </summary>
        private bool CanGoToTarget(CodeInsightTarget target)
        {
            return target?.CanGoToTarget ?? false;
        }

        [RelayCommand(CanExecute = nameof(CanGoToTarget))]
        private async Task GoToTargetAsync(CodeInsightTarget target)
        {
            // Repeats the CanExecute test because the command may be invoked without it, and it
            // also proves Location can be used below.
            if (target is not { CanGoToTarget: true })
            {
                return;
            }

            try
            {
                // A missing line number becomes 0 when the file is opened.
                await visualStudio.OpenFileAsync(target.Location.FilePath, target.Location.Line ?? 0);
                telemetry.AddAction("GoToTarget", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to target.");
            }
        }

        [RelayCommand]
        private async Task EnsureCanGoToFrameAsync()
        {
            try
            {
                CanExecuteGoToFrame = false;
                // Only the first .NET target with at least one frame matters; if there is none,
                // the flag set just above stays false.
                var target = CodeInsight?.Attributes?.Targets?.FirstOrDefault(target =>
                    target.Family == "dotnet" &&
                    target.StackTrace?.Frames?.Length > 0);

                if (target is not null)
                {
                    var match = MemberRegex.Match(SelectedFrame.Text);
                    var canGoToFrame = match.Success;
                    if (canGoToFrame)
                    {
                        // The regex match is only a cheap first filter; the symbol locator decides
                        // whether the member can actually be found.
                        canGoToFrame = await symbolLocator.CanGoToSourceAsync(match.Value);
                    }

                    CanExecuteGoToFrame = canGoToFrame;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including having no selected frame, leaves frame navigation
                // disabled.
                CanExecuteGoToFrame = false;
                logger.LogError(ex, "Failed to ensure stack trace is navigable.");
            }
        }

        /// <summary>
        /// Returns true after opening the first existing recent solution whose enclosing git
        /// repository has the given remote. Returns false when none match or any lookup fails.
        /// </summary>
        private async Task<bool> FindSolutionInRecentHistoryAsync(string origin)
        {
            if (string.IsNullOrEmpty(origin))
            {
                // Thrown outside the try block, so it reaches the caller instead of turning into a
                // false result.
                throw new ArgumentNullException(nameof(origin));
            }

            try
            {
                var recentSolutions = await visualStudio.GetRecentSolutionsAsync(checkFileExists: true);
                foreach (var solution in recentSolutions)
                {
                    var solutionDirectory = fileSystem.GetDirectoryName(solution);
                    if (string.IsNullOrEmpty(solutionDirectory))
                    {
                        continue;
                    }

                    // Each discovered repository is disposed at the end of its iteration,
                    // including the one whose solution is opened.
                    using var repo = git.Discover(solutionDirectory);
                    if (repo?.HasRemote(origin) == true)
                    {
                        logger.LogInformation("Opening solution '{solution}'...", solution);
                        await visualStudio.OpenSolutionAsync(solution);
                        logger.LogInformation("Solution '{solution}' opened.", solution);
                        // The newly opened solution may make the target reachable, so the command
                        // re-checks right away.
                        GoToTargetCommand.NotifyCanExecuteChanged();
                        return true;
                    }
                }

                logger.LogInformation("The repository '{origin}' was not found in recent solutions.", origin);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to find repository in recent solutions.");
            }
            return false;
        }

        [RelayCommand]
        private async Task TryGoToFrameAsync()
        {
            // Re-checks the current selection first so a single call works for a frame that was
            // just selected.
            await EnsureCanGoToFrameAsync();
            if (CanGoToFrame())
            {
                await GoToFrameAsync();
            }
        }

        private bool CanGoToFrame()
        {
            return CanExecuteGoToFrame;
        }

        [RelayCommand(CanExecute = nameof(CanGoToFrame))]
        private async Task GoToFrameAsync()
        {
            try
            {
                if (SelectedFrame is null)
                {
                    throw new Exception("Frame not selected.");
                }

                // The first target with frames is taken before the family is checked, so a
                // non-.NET first target ends in NotSupportedException even when a later target is
                // .NET.
                var target = CodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target?.StackTrace?.Frames?.Length > 0);
                if (target is null)
                {
                    throw new TargetNotFoundException("Target not found.");
                }
                else if (target?.Family != "dotnet")
                {
                    throw new NotSupportedException($"Target family '{target.Family}' is not supported.");
                }

                // If the frame text does not match, no navigation happens, but the telemetry
                // action below is still recorded.
                var match = MemberRegex.Match(SelectedFrame.Text);
                if (match.Success)
                {
                    await symbolLocator.GoToSourceAsync(match.Value);
                }

                telemetry.AddAction("GoToFrame", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to frame.");
            }
        }

        [RelayCommand]
        private void CopyStackTrace()
        {
            try
            {
                // The copied stack trace is one frame per line, taken from the first target that
                // has frames.
                var target = CodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target.StackTrace?.Frames?.Length > 0);
                if (target is { })
                {
                    var text = string.Join(Environment.NewLine, target.StackTrace.Frames.Select(frame => frame.Text));
                    clipboard.SetText(text);
                    telemetry.AddAction("CopyStackTrace", ViewName, TelemetryActionType.Click);
                }
                else
                {
                    // Having no target is only logged by the catch below; the clipboard is left
                    // unchanged.
                    throw new Exception("Target not found.");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to copy stack trace.");
            }
        }

        [RelayCommand]
        private void CopyFrame()
        {
            try
            {
                clipboard.SetText(SelectedFrame?.Text);
                telemetry.AddAction("CopyStackTraceFrame", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to copy stack trace frame.");
            }
        }

        private bool CanNavigateToCommit(CodeInsightTarget target)
        {
            // A commit link needs both the repository URL and the commit hash.
            return !string.IsNullOrEmpty(target?.RepositoryURL) && !string.IsNullOrEmpty(target?.Commit);
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToCommit))]
        private void NavigateToCommit(CodeInsightTarget target)
        {
            try
            {
                navigator.TryNavigateToCommit(target?.RepositoryURL, target?.Commit);
                telemetry.AddAction("GoToCommit", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to commit.");
            }
        }

        private bool CanNavigateToRepository(CodeInsightTarget target)
        {
            return !string.IsNullOrEmpty(target?.RepositoryURL);
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToRepository))]
        private void NavigateToRepository(CodeInsightTarget target)
        {
            try
            {
                navigator.TryNavigate(target?.RepositoryURL);
                telemetry.AddAction("GoToRepository", ViewName, TelemetryActionType.Click);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to navigate to repository.");
            }
        }

        [SuppressMessage("Reliability", "VSTHRD100:Avoid async void methods", Justification = "Called from Message Bus.")]
        public void Receive(UserSignInMessage message)
        {
            // Runs on the dispatcher because the message can arrive on any thread and the
            // properties below are bound to the view.
            dispatcher.FireAndForget(() =>
            {
                IsSignedIn = message.IsSignedIn;
                if (IsSignedIn)
                {
                    InitializeAsync().Forget();
                }
                else
                {
                    // Clearing the insight on sign-out also disables the commands tied to it
                    // through the property notifications.
                    CodeInsight = null;
                }
            });
        }

        [SuppressMessage("Reliability", "VSTHRD100:Avoid async void methods", Justification = "Called from Message Bus.")]
        public void Receive(SolutionChangedMessage message)
        {
            // Only an opened solution can make targets navigable, so closing one is ignored.
            if (message.IsSolutionOpen)
            {
                EnsureCanGoToTargets().Forget();
            }
        }

        [SuppressMessage("Reliability", "VSTHRD100:Avoid async void methods", Justification = "Called from Message Bus.")]
        public void Receive(IntellisenseProgressChangedMessage message)
        {
            // Frame resolution depends on IntelliSense, so frames are re-evaluated only after it
            // stops and only once an insight with targets is loaded.
            if (!message.IsInProgress && CodeInsight?.Attributes?.Targets is { } targets)
            {
                EnsureCanGoToFramesAsync().Forget();
            }
        }

        /// <summary>
        /// Safe to call more than once; deactivating unregisters from the messenger so no further
        /// messages update this instance.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            IsActive = false;
            disposed = true;
        }

        public async Task InitializeAsync()
        {
            Account account = null;
            // The account is chosen in this order: the requested organization first, then the
            // stored default account id, which is also compared against each account's
            // OrganizationId.
            if (!string.IsNullOrEmpty(OrganizationId))
            {
                account = userSettings.Accounts?.Find(candidate =>
                    !string.IsNullOrEmpty(candidate.OrganizationId) &&
                    candidate.OrganizationId.Equals(OrganizationId, StringComparison.InvariantCultureIgnoreCase));
            }

            if (account is null && !string.IsNullOrEmpty(userSettings.AccountId))
            {
                account = userSettings.Accounts?.Find(candidate =>
                    !string.IsNullOrEmpty(candidate.OrganizationId) &&
                    candidate.OrganizationId.Equals(userSettings.AccountId, StringComparison.InvariantCultureIgnoreCase));
            }

            if (account is null)
            {
                // Without a matching account the view falls back to signed out and nothing is
                // loaded.
                IsSignedIn = false;
                return;
            }

            session.Account = account;
            // A name that was already supplied takes precedence over the account's name.
            if (string.IsNullOrEmpty(OrganizationName))
            {
                OrganizationName = account.OrganizationName;
            }

            try
            {
                // Marks the load as busy so sign-in stays disabled; the finally block clears the
                // flag even after a failure.
                IsBusy = true;
                CodeInsight = await codeInsightsManager.GetCodeInsightAsync(CodeInsightId);
                if (CodeInsight is null)
                {
                    throw new Exception($"Code insight '{CodeInsightId}' not found.");
                }

                // Opening a solution needs a repository URL, so the first target that has one is
                // used.
                var target = CodeInsight?.Attributes?.Targets?.FirstOrDefault(target => !string.IsNullOrEmpty(target.RepositoryURL));
                if (target is null || string.IsNullOrEmpty(target.RepositoryURL))
                {
                    throw new Exception($"Code insight '{CodeInsightId}' repository URL not found.");
                }

                if (!await FindSolutionInRecentHistoryAsync(target.RepositoryURL))
                {
                    throw new Exception($"Solution not found for repository '{target.RepositoryURL}' in recently opened solutions.");
                }
            }
            catch (Exception ex)
            {
                // Every failure in loading, finding the repository or opening the solution is only
                // logged; the view stays on whatever CodeInsight was set.
                logger.LogError(ex, "Failed to open code insight.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Makes the insight's repository target navigable within the open repositories, then
        /// refreshes the commands that depend on it. Repository discovery is retried for a while
        /// through GetActiveRepositoriesAsync.
        /// </summary>
        private async Task EnsureCanGoToTargets()
        {
            var repositories = await GetActiveRepositoriesAsync();
            if (repositories is null || repositories.Count == 0)
            {
                return;
            }

            var target = CodeInsight?.Attributes?.Targets?.FirstOrDefault(target => !string.IsNullOrEmpty(target.RepositoryURL));
            if (target?.RepositoryURL is null)
            {
                return;
            }

            // Repository lookup is skipped only when the target is already navigable and has a
            // commit.
            if (!target.CanGoToTarget || string.IsNullOrEmpty(target.Commit))
            {
                // Remote matching runs on a thread-pool thread so that checking several
                // repositories does not block the caller.
                var repositoryTask = Task.Run(() =>
                {
                    // find a repository which origin matches the target repository URL
                    foreach (var repository in repositories)
                    {
                        if (repository.HasRemote(target.RepositoryURL))
                        {
                            return repository;
                        }
                    }

                    // return the first repository if none match the target repository URL
                    return repositories.FirstOrDefault();
                });

                if (repositoryTask is not null)
                {
                    var repository = await repositoryTask;
                    if (repository is not null)
                    {
                        // Maps the target's location and flag in the chosen repository when it has
                        // the target's remote. A commit is copied only when the target has none.
                        if (await repository.CanGoToBlameAsync(target.RepositoryURL))
                        {
                            await targetMapper.TryMapTargetAsync(target, repository);
                        }

                        if (string.IsNullOrEmpty(target.Commit) && repository.TryGetCommit(out var commit))
                        {
                            target.Commit = commit;
                        }
                    }
                }
            }

            // Both commands read fields that the mapping above may have just changed, so their
            // enabled state is re-evaluated.
            IRelayCommand[] commands =
            [
                GoToTargetCommand,
                NavigateToCommitCommand
            ];

            foreach (var command in commands)
            {
                command.NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Records on each .NET frame whether its member can be opened in source. The views can
        /// then mark frames one by one, not only the selected one.
        /// </summary>
        private async Task EnsureCanGoToFramesAsync()
        {
            try
            {
                foreach (var target in CodeInsight.Attributes.Targets)
                {
                    if (target.Family != "dotnet" || !(target.StackTrace?.Frames?.Length > 0))
                    {
                        continue;
                    }

                    foreach (var frame in target.StackTrace.Frames)
                    {
                        try
                        {
                            var match = MemberRegex.Match(frame.Text);
                            // A frame whose text fails the regex is marked not navigable without
                            // asking the symbol locator.
                            frame.CanGoToSource = match.Success && await symbolLocator.CanGoToSourceAsync(match.Value);
                        }
                        catch (Exception ex)
                        {
                            // Caught per frame so that one failing frame does not stop the rest
                            // from being evaluated.
                            logger.LogError(ex, "Failed to find frame location '{frame}'.", frame.Text);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers a missing insight or missing attributes, since the loop
                // dereferences them directly.
                logger.LogError(ex, "Failed to ensure can go to frames.");
            }
        }

        private Task<IReadOnlyCollection<IGitRepository>> GetActiveRepositoriesAsync()
        {
            // A null or empty result counts as a failure and is retried up to 10 times, 3 seconds
            // apart, so there are 11 attempts and about 30 seconds of waiting. After that the last
            // result is returned even if it is empty, and the caller checks for this.
            var policy = Policy
                .HandleResult<IReadOnlyCollection<IGitRepository>>(repositories => repositories is null || repositories.Count == 0)
                .WaitAndRetryAsync(
                    retryCount: 10,
#pragma warning disable VSTHRD002
                    sleepDurationProvider: _ => TimeSpan.FromSeconds(3)
#pragma warning restore VSTHRD002
                );

            return policy?.ExecuteAsync(git.GetActiveRepositoriesAsync);
        }
    }
}
