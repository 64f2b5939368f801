/*
 * Backs a tool window that lists code insights, tracks the selected one, and exposes navigation,
 * copy, dismiss and restore commands for it. The list is copied from the manager's collection at
 * construction and then reconciled against that collection whenever a CodeInsightsChangedMessage
 * arrives. Loading, sign-in, solution and package messages are applied through the dispatcher;
 * they set the flags that enable or disable commands, and sign-out or a closed solution clears the
 * list. Selecting an insight, either by command or by message, loads its details in the background
 * if it is only partial. Navigating to a stack frame first extracts a member signature from the
 * frame text with a regex, then asks the symbol locator whether that symbol can be reached, and
 * navigates only after that.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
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
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl
{
    /// <summary>
    /// CodeInsightsViewModel
    /// </summary>
    public partial class CodeInsightsViewModel : ObservableRecipient,
        ICodeInsightsViewModel,
        INotifyPropertyChanged,
        IRecipient<SelectCodeInsightMessage>,
        IRecipient<SolutionChangedMessage>,
        IRecipient<LoadingCodeInsightsMessage>,
        IRecipient<CodeInsightsChangedMessage>,
        IRecipient<UserSignInMessage>,
        IRecipient<PackageInitializedMessage>
    {
        private const string ViewName = "Code Insights";

        /// <summary>
        /// Matches an optional chain of dotted segments (letters, digits, angle brackets,
        /// underscores, backticks), then a member name, then a parenthesised argument list that
        /// stops lazily at the first closing parenthesis. For the frame text "at
        /// MyApp.Foo.Bar(Int32 x) in Foo.cs", no match can start at "at" because a space follows
        /// it, so the match is "MyApp.Foo.Bar(Int32 x)".
        /// </summary>
        private const string MemberRegexPattern = @"([A-Za-z0-9<>_`]+\.)*((.ctor|[A-Za-z0-9<>_\[,\]])+\(.*?\))";

        /// <summary>
        /// A single compiled instance shared by the check and the navigation paths, so both derive
        /// the same symbol string from a frame.
        /// </summary>
        private static readonly Regex MemberRegex = new(MemberRegexPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private readonly ILogger logger;
        private readonly INavigator navigator;
        private readonly IDispatcher dispatcher;
        private readonly ISessionContext session;
        private readonly ITelemetryClient telemetry;
        private readonly IClipboardService clipboard;
        private readonly ISymbolLocator symbolLocator;
        private readonly IVisualStudioService visualStudio;
        private readonly ICodeInsightsManager codeInsightsManager;

        [ObservableProperty]
        private bool isSolutionOpen;

        [ObservableProperty]
        private StackTraceFrame selectedFrame;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
        private bool isSignedIn;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
        private bool isInitializing;

        /// <summary>
        /// Caches the result of the asynchronous symbol check, because a command's CanExecute must
        /// answer synchronously. Each change re-queries GoToFrameCommand.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GoToFrameCommand))]
        private bool canExecuteGoToFrame;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotBusy))]
        [NotifyCanExecuteChangedFor(nameof(SignInCommand))]
        private bool isBusy;

        /// <summary>
        /// Replacing the collection instance also raises a change notification for IsBusy; adding
        /// or removing items does not.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsBusy))]
        private ObservableCollection<CodeInsight> codeInsights;

        /// <summary>
        /// Setting this re-queries four commands, so their enabled state follows the selection
        /// without extra calls.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(GoToSourceCommand))]
        [NotifyCanExecuteChangedFor(nameof(ViewOnDatadogCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigateToServiceCommand))]
        [NotifyCanExecuteChangedFor(nameof(NavigateToCommitCommand))]
        private CodeInsight selectedCodeInsight;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeInsightsViewModel"/> class.
        /// </summary>
        public CodeInsightsViewModel(
            ILogger logger,
            INavigator navigator,
            IDispatcher dispatcher,
            ISessionContext session,
            ITelemetryClient telemetry,
            IClipboardService clipboard,
            ISymbolLocator symbolLocator,
            IVisualStudioService visualStudio,
            ICodeInsightsManager codeInsightsManager)
        {
            this.logger = logger;
            this.session = session;
            this.navigator = navigator;
            this.telemetry = telemetry;
            this.clipboard = clipboard;
            this.dispatcher = dispatcher;
            this.visualStudio = visualStudio;
            this.symbolLocator = symbolLocator;
            this.codeInsightsManager = codeInsightsManager;
            // The collection is created before IsActive turns on message registration, so a
            // CodeInsightsChangedMessage handled right away finds a non-null list to reconcile.
            InitializeCodeInsights();
            IsActive = true;
            IsInitializing = true;
            // These flags are copied from the session and the manager so the view reflects
            // sign-in, solution and loading state that was set before this instance was created.
            IsSignedIn = session.IsSignedIn;
            IsInitializing = session.IsInitializing;
            IsSolutionOpen = session.IsSolutionOpen;
            IsBusy = codeInsightsManager.IsLoading;
        }

        /// <summary>
        /// Gets a value indicating whether action buttons are enabled.
        /// </summary>
        public bool IsNotBusy => !IsBusy;

        [RelayCommand]
        private void SetSelectedCodeInsight(object obj)
        {
            // Reference comparison. Passing the item that is already selected does nothing, so it
            // is neither deselected nor initialized again.
            if (obj == SelectedCodeInsight)
            {
                return;
            }

            if (SelectedCodeInsight != null)
            {
                SelectedCodeInsight.IsSelected = false;
            }

            if (obj is CodeInsight codeInsight)
            {
                SelectedCodeInsight = codeInsight;
                InitializeCodeInsight(codeInsight);
            }
            else
            {
                // Any argument that is not a CodeInsight, including null, clears the selection.
                SelectedCodeInsight = null;
            }
        }

        [RelayCommand(CanExecute = nameof(CanSignIn))]
        private void SignIn()
        {
            Messenger.Send<SignInRequestMessage>();
        }

        /// <summary>
        /// Sign-in is offered only when idle, initialized and signed out; the attributes on IsBusy,
        /// IsSignedIn and IsInitializing re-query this check.
        /// </summary>
        private bool CanSignIn() => !IsBusy && !IsSignedIn && !IsInitializing;

        /// <summary>
        /// Determines whether a code insight should be shown.
        /// </summary>
        /// <param name="codeInsight">The Code Insight to test.</param>
        /// <returns>Whether the code insight should be shown.</returns>
        public bool Filter(CodeInsight codeInsight)
        {
            // Insights that are null, not flagged for the tool window, or matched by the session's
            // exclusion list are hidden in every scope.
            if (codeInsight is null ||
                !codeInsight.Visibility.HasFlag(CodeInsightVisibility.ToolWindow) ||
                codeInsight.IsExcluded(session.CodeInsightsExclusionList))
            {
                return false;
            }

            // Any scope value other than the two listed hides every insight. In CurrentDocument
            // scope, the file path is compared with plain string equality, which is case-sensitive
            // and ordinal. For example, "C:\src\A.cs" does not match "c:\src\a.cs".
            return session.CodeInsightsScope switch
            {
                CodeInsightScope.EntireSolution => true,
                CodeInsightScope.CurrentDocument =>
                    !string.IsNullOrEmpty(session.ActiveDocument) && codeInsight.HasTargets &&
                    codeInsight.Attributes.Targets.Any(target => target.HasLocation && target.Location.FilePath == session.ActiveDocument),
                _ => false
            };
        }

        [RelayCommand(CanExecute = nameof(CanGoToSource))]
        private async Task GoToSourceAsync()
        {
            telemetry.AddAction("GoToSource", ViewName, TelemetryActionType.Click);
            // Picks the first target that can be navigated to. If there is none, null is passed
            // and GoToTargetAsync returns without doing anything.
            await GoToTargetAsync(SelectedCodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target.CanGoToTarget));
        }

        [RelayCommand(CanExecute = nameof(CanGoToTarget))]
        private async Task GoToTargetAsync(CodeInsightTarget target)
        {
            // This check repeats CanGoToTarget because GoToSourceAsync calls this method directly
            // and so bypasses the command's CanExecute.
            if (target == null || !target.CanGoToTarget)
            {
                return;
            }

            try
            {
                telemetry.AddAction("GoToTarget", ViewName, TelemetryActionType.Click);

                if (target.HasLocation)
                {
                    // If Line has no value, reading .Value throws, and the catch below logs the
                    // failure.
                    await visualStudio.OpenFileAsync(target.Location.FilePath, target.Location.Line.Value);
                }
                else
                {
                    // Throwing sends the case of a target with no location to the same logging
                    // path as any other failure.
                    throw new TargetNotFoundException("Target has no location.");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to go to code insight target.");
            }
        }

        [RelayCommand]
        private async Task EnsureCanGoToFrameAsync()
        {
            try
            {
                // The flag is reset first, so the command stays disabled while the check runs and
                // after any early exit or exception.
                CanExecuteGoToFrame = false;

                // Frame navigation is only checked for the first target in the dotnet family that
                // has at least one frame.
                var target = SelectedCodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target.Family == "dotnet" && target.StackTrace?.Frames?.Length > 0);

                if (target != null)
                {
                    // If SelectedFrame is null, this dereference throws, and the catch leaves the
                    // flag false. If the text does not match the regex, the flag also stays false.
                    if (MemberRegex.Match(SelectedFrame.Text) is { Success: true} regexMatch)
                    {
                        var symbol = regexMatch.Value;
                        // Assigning the flag raises CanExecuteChanged on GoToFrameCommand through
                        // the attribute on the field.
                        CanExecuteGoToFrame = await symbolLocator.CanGoToSourceAsync(symbol);
                    }
                }
            }
            catch (Exception e)
            {
                CanExecuteGoToFrame = false;
                logger.LogError(e, "Failed to check whether stack trace frame is navigable.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanGoToFrame))]
        private async Task GoToFrameAsync()
        {
            try
            {
                telemetry.AddAction("GoToFrame", ViewName, TelemetryActionType.Click);

                if (SelectedFrame == null)
                {
                    throw new FrameNotFoundException("Selected frame not found.");
                }

                // This selects the first target that has frames, whatever its family. A target
                // from another family then ends in the NotSupportedException below, which is
                // logged.
                var target = SelectedCodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target?.StackTrace?.Frames?.Length > 0);

                if (target == null)
                {
                    throw new TargetNotFoundException("Target not found.");
                }
                
                if (target?.Family != "dotnet")
                {
                    throw new NotSupportedException($"Target family '{target.Family}' is not supported.");
                }

                // If the frame text contains no member signature, the method returns without
                // navigating and without logging anything.
                if (MemberRegex.Match(SelectedFrame.Text) is { Success: true } regexMatch)
                {
                    var symbol = regexMatch.Value;
                    await symbolLocator.GoToSourceAsync(symbol);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to go to stack trace frame.");
            }
        }

        [RelayCommand]
        private async Task TryGoToFrameAsync()
        {
            // The check runs first so that navigation uses a freshly computed flag rather than
            // whatever an earlier check left behind.
            await EnsureCanGoToFrameAsync();

            if (CanGoToFrame())
            {
                await GoToFrameAsync();
            }
        }

        /// <summary>
        /// Only reads the cached flag. EnsureCanGoToFrameAsync must have run for it to be
        /// meaningful.
        /// </summary>
        private bool CanGoToFrame() => CanExecuteGoToFrame;

        [RelayCommand]
        private void CopyStackTrace()
        {
            try
            {
                telemetry.AddAction("CopyStackTrace", ViewName, TelemetryActionType.Click);
                // Copies the whole stack of the first target that has frames, regardless of which
                // frame is selected.
                var target = SelectedCodeInsight?.Attributes?.Targets?.FirstOrDefault(target => target.StackTrace?.Frames?.Length > 0);

                if (target == null)
                {
                    throw new TargetNotFoundException("Target not found.");
                }

                // Each frame's text becomes one line. For frames "A()" and "B()" the clipboard
                // receives "A()", a newline, then "B()".
                var text = string.Join(Environment.NewLine, target.StackTrace.Frames.Select(frame => frame.Text));
                clipboard.SetText(text);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to copy stack trace.");
            }
        }

        [RelayCommand]
        private void CopyFrame()
        {
            try
            {
                telemetry.AddAction("CopyStackTraceFrame", ViewName, TelemetryActionType.Click);
                clipboard.SetText(SelectedFrame?.Text);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to copy stack trace frame.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToService))]
        private void NavigateToService(CodeInsightTarget target)
        {
            try
            {
                telemetry.AddAction("GoToService", ViewName, TelemetryActionType.Click);
                // CanNavigateToService already rejects an empty service. The null-conditional
                // access only matters when the method is called without that check.
                navigator.TryNavigateToService(target?.Service);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to navigate to service.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToCommit))]
        private void NavigateToCommit(CodeInsightTarget target)
        {
            try
            {
                telemetry.AddAction("GoToCommit", ViewName, TelemetryActionType.Click);
                // Needs both the repository URL and the commit hash, and CanNavigateToCommit
                // enforces both.
                navigator.TryNavigateToCommit(target?.RepositoryURL, target?.Commit);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to navigate to commit.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToRepository))]
        private void NavigateToRepository(CodeInsightTarget target)
        {
            try
            {
                telemetry.AddAction("GoToRepository", ViewName, TelemetryActionType.Click);
                navigator.TryNavigate(target?.RepositoryURL);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to navigate to repository.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanViewOnDatadog))]
        private void ViewOnDatadog(CodeInsight codeInsight)
        {
            try
            {
                telemetry.AddAction("GoToCodeInsight", ViewName, TelemetryActionType.Click);
                // Only the first link is used. Any further links on the insight are ignored.
                var url = codeInsight?.Attributes?.Links?.FirstOrDefault()?.URL;
                navigator.TryNavigateToDatadog(url);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to navigate to Code Insight.");
            }
        }

        [RelayCommand(CanExecute = nameof(CanNavigateToReference))]
        private void NavigateToReference(string path)
        {
            try
            {
                telemetry.AddAction("GoToReference", ViewName, TelemetryActionType.Click);
                // The path is handed to the same Datadog navigation as a full insight URL.
                navigator.TryNavigateToDatadog(path);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to navigate to reference.");
            }
        }

        [RelayCommand]
        private async Task DismissAsync(CodeInsight insight)
        {
            try
            {
                telemetry.AddAction("DismissCodeInsight", ViewName, TelemetryActionType.Click);
                await codeInsightsManager.DismissCodeInsightAsync(insight);
                // Only a dismiss triggers a view refresh; after a restore the row and panel follow
                // the insight's IsDismissed notification, and the manager reindexes it.
                Messenger.Send<RefreshCodeInsightsViewMessage>();
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to dismiss code insight.");
            }
        }

        [RelayCommand]
        private async Task RestoreAsync(CodeInsight insight)
        {
            try
            {
                telemetry.AddAction("RestoreCodeInsight", ViewName, TelemetryActionType.Click);
                await codeInsightsManager.RestoreCodeInsightAsync(insight);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to restore code insight.");
            }
        }

        [RelayCommand]
        private void Hide()
        {
            try
            {
                // Clearing the selection re-queries the four selection-bound commands through the
                // field's attributes.
                SelectedCodeInsight = null;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to hide code insight.");
            }
        }

        /// <summary>
        /// Comparing with true turns a null result from the null-conditional chain into false.
        /// </summary>
        private bool CanGoToSource() => SelectedCodeInsight?.Attributes?.Targets?.Any(target => target.CanGoToTarget) == true;

        private bool CanGoToTarget(CodeInsightTarget target) => target?.CanGoToTarget ?? false;

        private bool CanViewOnDatadog(CodeInsight codeInsight) => !string.IsNullOrEmpty(codeInsight?.Attributes?.Links?.FirstOrDefault()?.URL);

        private bool CanNavigateToService(CodeInsightTarget target) => !string.IsNullOrEmpty(target?.Service);

        private bool CanNavigateToCommit(CodeInsightTarget target) => !string.IsNullOrEmpty(target?.RepositoryURL) && !string.IsNullOrEmpty(target?.Commit);

        private bool CanNavigateToRepository(CodeInsightTarget target) => !string.IsNullOrEmpty(target?.RepositoryURL);

        private bool CanNavigateToReference(string path) => !string.IsNullOrEmpty(path);

        /// <summary>
        /// Initializes the list of code insights.
        /// </summary>
        public void InitializeCodeInsights()
        {
            // Assigns only while the collection is null, so later calls keep the existing list.
            // After construction, Receive(CodeInsightsChangedMessage) keeps it in step by
            // reconciling. The collection starts as a copy of the manager's items at this moment.
            CodeInsights ??= new ObservableCollection<CodeInsight>(codeInsightsManager.CodeInsights);
        }

        /// <summary>
        /// Loads code insight details.
        /// </summary>
        /// <param name="codeInsight">The code insight.</param>
        private void InitializeCodeInsight(CodeInsight codeInsight)
        {
            // Prevents a second fetch while one is running and any fetch once details are loaded.
            if (codeInsight.Initializing || codeInsight.Initialized)
            {
                return;
            }

            if (codeInsight.IsPartial)
            {
                // The flag is set before the task starts, so selecting the same insight again
                // during the fetch returns at the guard above.
                codeInsight.Initializing = true;

                // fetch code insight details from the API, update the model on the main thread
                Task.Run(() => codeInsightsManager.UpdateCodeInsightAsync(codeInsight))
                    .ContinueWith(t =>
                    {
                        codeInsight.Initializing = false;
                        codeInsight.Initialized = true;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                // A non-partial insight already carries its details, so it is marked complete
                // without a fetch.
                codeInsight.Initialized = true;
            }
        }

        #region IRecipient

        public void Receive(LoadingCodeInsightsMessage message)
        {
            // Messages can arrive on any thread, so state changes that the view binds to are
            // marshalled through the dispatcher. IsBusy is cleared only by the
            // CodeInsightsChangedMessage handler.
            dispatcher.FireAndForget(() =>
            {
                IsBusy = true;
            });
        }

        public void Receive(CodeInsightsChangedMessage message)
        {
            dispatcher.FireAndForget(() =>
            {
                try
                {
                    // the code insights cache updated
                    var cached = codeInsightsManager.CodeInsights;

                    // A null cache is logged and then treated the same as an empty one: the
                    // selection and the list are both cleared.
                    if (cached == null)
                    {
                        logger.LogWarning("The code insights cache is null.");
                        ClearCodeInsights();
                    }
                    else if (cached.Count == 0)
                    {
                        ClearCodeInsights();
                    }
                    else
                    {
                        // pull all code insights
                        // if an item is currently in the view but not in the new result set, remove it
                        if (CodeInsights.Count > 0)
                        {
                            // Except compares items with their default equality and returns
                            // distinct items. ToList materialises the result before the loop below
                            // changes CodeInsights. For a view holding {A, B, C} and a cache
                            // holding {B, C, D}, A is removed here.
                            var removed = CodeInsights.Except(cached).ToList();

                            if (removed.Count > 0)
                            {
                                logger.LogTrace("Removing {0} code insights from view.", removed.Count);

                                foreach (var item in removed)
                                {
                                    if (SelectedCodeInsight == item)
                                    {
                                        // The selection is dropped before its item leaves the
                                        // list, so the selection never points at a row that is not
                                        // shown.
                                        SelectedCodeInsight = null;
                                    }

                                    CodeInsights.Remove(item);
                                }
                            }
                        }

                        // if an item is not in the view but is in the new result set, add it
                        foreach (var item in cached)
                        {
                            // Existing rows keep their order and missing items are appended at the
                            // end. Continuing the example, the view ends as {B, C, D}, whatever
                            // order the cache uses.
                            if (!CodeInsights.Contains(item))
                            {
                                CodeInsights.Add(item);
                            }
                        }
                    }

                    // Busy ends only once the list matches the cache, or was cleared because the
                    // cache was null or empty.
                    IsBusy = false;
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed to render code insights.");
                }
            });
        }

        public void Receive(SolutionChangedMessage message)
        {
            dispatcher.FireAndForget(() =>
            {
                IsSolutionOpen = message.IsSolutionOpen;

                // Closing the solution removes all insights and the selection from the view.
                if (!IsSolutionOpen)
                {
                    ClearCodeInsights();
                }
            });
        }

        public void Receive(UserSignInMessage message)
        {
            dispatcher.FireAndForget(() =>
            {
                IsSignedIn = message.IsSignedIn;

                // Signing out removes all insights and the selection from the view.
                if (!IsSignedIn)
                {
                    ClearCodeInsights();
                }
            });
        }

        public void Receive(SelectCodeInsightMessage message)
        {
            // Unlike the other handlers, this one is not marshalled through the dispatcher and
            // runs on the sender's thread. The detail fetch inside InitializeCodeInsight depends
            // on that thread's synchronization context.
            var codeInsight = message.CodeInsight;

            if (SelectedCodeInsight != null)
            {
                // The previous item is unmarked so that only one row shows as selected.
                SelectedCodeInsight.IsSelected = false;
            }

            SelectedCodeInsight = codeInsight;

            if (SelectedCodeInsight != null)
            {
                SelectedCodeInsight.IsSelected = true;
                InitializeCodeInsight(codeInsight);
            }
        }

        public void Receive(PackageInitializedMessage message)
        {
            dispatcher.FireAndForget(() =>
            {
                // Clearing this flag can enable SignInCommand, provided the view is also idle and
                // signed out.
                IsInitializing = false;
            });
        }

        #endregion IRecipient

        /// <summary>
        /// Clears the list of code insights.
        /// </summary>
        private void ClearCodeInsights()
        {
            // The selection is cleared before the list, so bindings never show a selected item
            // that is missing from the list. The null-conditional call covers a list that has not
            // been created yet.
            SelectedCodeInsight = null;
            CodeInsights?.Clear();
        }
    }
}
