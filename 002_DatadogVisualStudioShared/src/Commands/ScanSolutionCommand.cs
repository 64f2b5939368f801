/*
 * Runs static code analysis over the open solution's files and loads the results into the shared
 * error list. Invoking the command again during a scan offers to cancel it. ExecuteAsync lists the
 * solution items, builds a StaticAnalysisScan to collect results and counts, and starts one task
 * per item; a single-slot semaphore lets AnalyzeAsync work on only one file at a time. After all
 * tasks finish, it turns the results into per-file violations, refills the error list on the main
 * thread and reports a summary on the status bar. The isRunning flag and cancellationTokenSource
 * are shared by ExecuteAsync, Cancel and BeforeQueryStatus.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Shared.ErrorsList;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.ScanSolutionCommand)]
    internal class ScanSolutionCommand : BaseDICommand
    {
        private const int MinFilesThreshold = 100;
        private const int MaxFilesThreshold = 500;
        /// <summary>
        /// These are the possible values for the first StaticAnalysisScan argument: 1.0 for up to
        /// 100 files, 0.7 for more than 100 and up to 500, and 0.5 for more than 500.
        /// </summary>
        private const double MinThresholdUtilization = 1.0;
        private const double MidThresholdUtilization = 0.7;
        private const double MaxThresholdUtilization = 0.5;
        private const string DefaultEncoding = "utf-8";
        private const string ErrorMessage = "Failed to run static code analysis.";
        /// <summary>
        /// This is true from the start of a scan until its finally block. It decides whether an
        /// execution starts a scan or asks to cancel one, and it picks the menu text.
        /// </summary>
        private bool isRunning;

        private CancellationTokenSource cancellationTokenSource;
        private readonly ILogger logger;
        private readonly ISessionContext session;
        private readonly IFileSystem fileSystem;
        private readonly IStaticAnalysisManager manager;
        private readonly IDialogService dialogService;
        private readonly IVisualStudioService visualStudio;
        private readonly ITelemetryClient telemetry;
        private readonly TableDataSource errorList;

        public ScanSolutionCommand(
            DIToolkitPackage package,
            ILogger logger,
            IVisualStudioService visualStudio,
            IStaticAnalysisManager manager,
            ISessionContext session,
            IFileSystem fileSystem,
            IDialogService dialogService,
            ITelemetryClient telemetry)
            : base(package)
        {
            this.logger = logger;
            this.session = session;
            this.fileSystem = fileSystem;
            this.manager = manager;
            this.dialogService = dialogService;
            this.visualStudio = visualStudio;
            this.telemetry = telemetry;

            errorList = TableDataSource.Instance;
        }

        /// <summary>
        /// The menu reads Cancel Scan during a scan and Scan Solution otherwise. It is disabled
        /// unless a solution is open and the manager is ready with its rules loaded.
        /// </summary>
        protected override void BeforeQueryStatus(EventArgs e)
        {
            base.Command.Text = isRunning ? "Cancel Scan" : "Scan Solution";
            base.Command.Enabled = session.IsSolutionOpen && manager.IsReady && manager.RulesLoaded;
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            // When the analyzer status check returns false, nothing happens, not even cancellation
            // of a running scan.
            if (await dialogService.CheckStaticAnalyzerStatusAsync(visualStudio, manager))
            {
                // A second execution during a scan only requests cancellation and returns. The
                // first execution then finishes and resets the shared state.
                if (isRunning)
                {
                    Cancel();
                    return;
                }

                isRunning = true;
                cancellationTokenSource = new CancellationTokenSource();
                var action = telemetry.StartAction("StaticAnalysis", "Background");

                try
                {
                    var solutionItems = await visualStudio.GetSolutionItemsAsync();

                    // For example, 600 items exceed 500 and give 0.5, and 250 items give 0.7.
                    // Because the comparisons are strict, exactly 100 items give 1.0 and exactly
                    // 500 give 0.7.
                    var scan = new StaticAnalysisScan(
                        solutionItems.Count > MaxFilesThreshold
                            ? MaxThresholdUtilization
                            : (solutionItems.Count > MinFilesThreshold ? MidThresholdUtilization : MinThresholdUtilization),
                        solutionItems.Count,
                        cancellationTokenSource.Token);

                    // With a count of one, each loop iteration waits until the previous file's
                    // task releases the slot. Files are therefore analyzed one at a time on
                    // thread-pool threads, and the loop paces the task launches.
                    using var semaphore = new SemaphoreSlim(1, 1);
                    var tasks = new List<Task>();

                    await visualStudio.ShowStatusBarProgressAsync("Running static code analysis...", scan.TotalAnalyzedFiles, scan.TotalAnalyzableFiles);

                    foreach (var solutionItem in solutionItems)
                    {
                        await semaphore.WaitAsync();

                        async Task Analyze()
                        {
                            try
                            {
                                await AnalyzeAsync(scan, solutionItem, scan.CancellationToken);
                            }
                            catch (OperationCanceledException)
                            {
                                // Do nothing - allow clean up of the semaphore
                            }
                            catch (Exception ex)
                            {
                                scan.IncrementErrors();
                                logger.LogError(ex, "Failed to analyze file '{fileName}'.", solutionItem?.FileName);
                            }
                            finally
                            {
                                // The slot is released on every exit path, including cancellation.
                                // Otherwise the next WaitAsync in the loop would never return.
                                semaphore.Release();
                            }
                        }

                        tasks.Add(Task.Run(async () => await Analyze()));
                    }

                    // The last launched task may still be running when the loop ends, so this
                    // waits for it and all earlier tasks.
                    await Task.WhenAll(tasks.ToArray());

                    // Cancellations inside Analyze are swallowed, so this rethrows here. That
                    // sends a canceled scan to the OperationCanceledException handler instead of
                    // publishing partial results.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    await visualStudio.ShowStatusBarProgressAsync("Updating error list...", scan.TotalAnalyzableFiles, scan.TotalAnalyzableFiles);

                    var fileViolations = scan.CalculateMetrics((exception) => logger.LogError(exception, "Failed to calculate metrics."));

                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

                    visualStudio.CreateErrorList();
                    UpdateErrorList(fileViolations);

                    var summary = scan.GetSummary();

                    telemetry.StopAction(action, new Dictionary<string, object>
                    {
                        { "Files", scan.TotalAnalyzedFiles },
                        { "Issues", scan.TotalIssues },
                        { "Warnings", scan.TotalWarnings },
                        { "Critical", scan.TotalCritical },
                        { "Errors", scan.TotalErrors }
                    });
                    await ShowSummaryAsync(summary);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported as a canceled telemetry action rather than an
                    // error. The existing error list is left untouched because UpdateErrorList is
                    // never reached.
                    telemetry.CancelAction(action);
                    await ShowSummaryAsync("Static code analysis was canceled by the user.");
                }
                catch (Exception ex)
                {
                    telemetry.StopActionWithError(action, ErrorMessage, ex);
                    await ShowSummaryAsync(ErrorMessage);
                    logger.LogError(ex, ErrorMessage);
                    dialogService.ShowError(
                        $"{ErrorMessage} See output log for more information.{Environment.NewLine}{Environment.NewLine}{ex.Message}");
                }
                finally
                {
                    // This runs after success, cancellation and failure alike, so the next
                    // execution starts a new scan instead of offering to cancel.
                    cancellationTokenSource?.Dispose();
                    cancellationTokenSource = null;
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Does nothing when no scan is running or cancellation has already been requested, so
        /// repeated clicks ask only once. The token is canceled only on a Yes answer.
        /// </summary>
        private void Cancel()
        {
            if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            if (dialogService.ShowConfirmation("Are you sure you want to cancel?") == DialogResult.Yes)
            {
                cancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Files in an unsupported language and files that are not on disk are skipped without
        /// being collected. A canceled token skips reading the file at all.
        /// </summary>
        private async Task AnalyzeAsync(StaticAnalysisScan scan, SolutionItemInfo solutionItem, CancellationToken cancellationToken = default)
        {
            var language = LanguageUtils.ParseFromFileName(solutionItem.FileName);

            if (SupportedLanguages.IsSupported(language) &&
                fileSystem.FileExists(solutionItem.FileName) &&
                !cancellationToken.IsCancellationRequested)
            {
                var content = fileSystem.ReadAllText(solutionItem.FileName);
                var violations = await manager.AnalyzeAsync(solutionItem.FileName, content, language, DefaultEncoding, cancellationToken);

                // Results that arrive after cancellation are discarded, because this throws before
                // Collect is called.
                cancellationToken.ThrowIfCancellationRequested();

                scan.Collect(solutionItem.FileName, solutionItem.ProjectName, violations);

                // The status bar is refreshed only when the analyzed count is an exact multiple of
                // UpdateInterval. For example, with an interval of 10 it refreshes at files 10, 20
                // and 30, not after every file.
                if (scan.TotalAnalyzedFiles > 0 &&
                    (scan.TotalAnalyzedFiles % scan.UpdateInterval) == 0 &&
                    !cancellationToken.IsCancellationRequested)
                {
                    await visualStudio.ShowStatusBarProgressAsync("Running static code analysis...",
                        scan.TotalAnalyzedFiles,
                        scan.TotalAnalyzableFiles);
                }
            }
        }

        /// <summary>
        /// Replaces the error list contents by clearing everything first. Only non-null files that
        /// have violations are then added, each under its own project and file name.
        /// </summary>
        private void UpdateErrorList(List<StaticAnalysisFileViolations> fileViolations)
        {
            errorList.Clear();

            foreach (var file in fileViolations.Where(file => file is not null && file.HasViolations))
            {
                errorList.AddErrors(file.Violations.Select(violation => violation.ToError()), file.ProjectName, file.FileName);
            }
        }

        /// <summary>
        /// Resets the status bar progress to a completed 1 of 1, then shows the message. Any
        /// failure is logged so that it does not escape the handlers that call this method.
        /// </summary>
        private async Task ShowSummaryAsync(string message)
        {
            try
            {
                await visualStudio.ShowStatusBarProgressAsync(string.Empty, 1, 1);
                await visualStudio.ShowStatusBarMessageAsync(message);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to show summary message.");
            }
        }
    }
}
