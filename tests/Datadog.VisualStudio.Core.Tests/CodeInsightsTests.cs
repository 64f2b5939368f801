/*
 * Drives the code insights feature end to end: each test builds its own service container from
 * InsightsFixture, feeds managers, view models and jobs with messages and commands as the
 * extension would, and checks the results through the fakes FakeVisualStudio, FakeGitService and
 * FakeClipboard. Work started by a message or a job runs in the background, so the tests poll with
 * InsightsFixture.WaitUntilAsync before asserting.
 */
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.CodeInsights.Impl;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Managers.Impl;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(InsightsCollection.Name)]
public class CodeInsightsTests(InsightsFixture fixture)
{
    [Fact]
    public async Task TheJobFetchesTheSolutionsInsightsAndMapsTheirTargetsToLocalLines()
    {
        using var services = await fixture.CreateServicesAsync();
        // The concrete manager is used so the test can send it a message directly and watch
        // IsLoading.
        var manager = (CodeInsightsManager)services.GetRequiredService<ICodeInsightsManager>();

        // The refresh only starts the fetch; waiting for both a non-empty list and loading to end
        // keeps the assertions from seeing a half-done refresh.
        manager.Receive(new RefreshCodeInsightsMessage());
        await InsightsFixture.WaitUntilAsync(() => manager.CodeInsights.Count > 0 && !manager.IsLoading);

        // Sorting makes the check independent of the order in which the job adds insights.
        Assert.Equal(["ins-error-1", "ins-vuln-1"], manager.CodeInsights.Select(insight => insight.Id).Order());
        var insight = Assert.Single(manager.GetCodeInsights(fixture.OrderService, 41, 41, CodeInsightVisibility.Editor));
        var target = insight.Attributes.Targets[0];
        Assert.Equal(new SourceLocation(fixture.OrderService, 41), target.Location);
        // Both flags are true only once the target and its first stack frame were mapped to a
        // local file.
        Assert.True(target.CanGoToTarget);
        Assert.True(target.StackTrace.Frames[0].CanGoToSource);
        Assert.Empty(manager.GetCodeInsights(fixture.OrderService, 0, 40, CodeInsightVisibility.Editor));

        // The vulnerability's target names the ssh form of the https remote and no commit: the working-tree file at its line.
        var vulnerability = manager.CodeInsights.Single(insight => insight.Id == "ins-vuln-1").Attributes.Targets[0];
        Assert.Equal(new SourceLocation(Path.Combine(fixture.RepositoryPath, "src", "Shop", "Payments", "PaymentStore.cs"), 16), vulnerability.Location);
    }

    [Fact]
    public async Task AnOpenedFileGetsItsInsightsWhichTheEditorShowsAndSelectsInTheToolWindow()
    {
        using var services = await fixture.CreateServicesAsync();
        var manager = services.GetRequiredService<ICodeInsightsManager>();
        var toolWindow = services.GetRequiredService<CodeInsightsViewModel>();
        var adornment = services.GetRequiredService<CodeInsightsAdornmentViewModel>();

        ((DocumentManager)services.GetRequiredService<Managers.IDocumentManager>()).Receive(new DocumentOpenedMessage(fixture.OrderService));
        await InsightsFixture.WaitUntilAsync(() => toolWindow.CodeInsights.Count > 0);
        var shown = manager.GetCodeInsights(fixture.OrderService, 0, 50, CodeInsightVisibility.Editor);
        // The adornment gets the insights the way the editor tag would hand them over.
        adornment.Update(new InsightsTag(shown));
        // Selecting in the editor must reach the tool window as the same object, with IsSelected
        // set.
        adornment.SelectCodeInsightCommand.Execute(shown.First());

        // Only the opened file's insight is listed; the vulnerability lies in another file.
        Assert.Equal("ins-error-1", Assert.Single(toolWindow.CodeInsights).Id);
        Assert.Same(shown.First(), toolWindow.SelectedCodeInsight);
        Assert.True(toolWindow.SelectedCodeInsight.IsSelected);
        // With no parameter the command goes to the selected insight; the fake records each
        // opening as path and line.
        await toolWindow.GoToSourceCommand.ExecuteAsync(null);
        Assert.Contains($"{fixture.OrderService}:41", ((FakeVisualStudio)services.GetRequiredService<IVisualStudioService>()).Opened);

        // A select message without an insight clears the selection.
        toolWindow.Receive(new SelectCodeInsightMessage(null));
        Assert.Null(toolWindow.SelectedCodeInsight);
        // Clearing the selection also resets IsSelected on the insight that was selected.
        Assert.False(shown.First().IsSelected);
    }

    [Fact]
    public async Task ADismissedInsightIsKeptOutUntilRestoredAndOldDismissalsAreCleanedUp()
    {
        using var services = await fixture.CreateServicesAsync();
        var manager = services.GetRequiredService<ICodeInsightsManager>();
        var dismissed = services.GetRequiredService<IDismissedInsightsService>();
        var toolWindow = services.GetRequiredService<CodeInsightsViewModel>();
        services.GetRequiredService<ISessionContext>().CodeInsightsScope = CodeInsightScope.EntireSolution;
        await manager.UpdateCacheAsync(fixture.OrderService, new HostEnvironment("prod", "prod", true), Timeframe.Default(), []);
        var insight = Assert.Single(manager.GetCodeInsights(fixture.OrderService, 0, 50, CodeInsightVisibility.Editor));

        // Dismissing writes the insight to dismissed-insights.txt in the user directory; the extra
        // entry, an id and a timestamp split by a tab, is an old dismissal for the cleanup job to
        // remove.
        await toolWindow.DismissCommand.ExecuteAsync(insight);
        File.AppendAllLines(Path.Combine(((FakeVisualStudio)services.GetRequiredService<IVisualStudioService>()).UserDirectory, "dismissed-insights.txt"),
                            ["ins-long-gone\t2020-01-01T00:00:00.0000000Z"]);
        // The job runs in the background, so the test waits until one dismissal is left.
        await services.GetRequiredService<IJobScheduler>().TriggerJobAsync<CleanupDismissedInsightsJob>();
        await InsightsFixture.WaitUntilAsync(() => dismissed.GetDismissedCodeInsightsAsync().Result.Count == 1);

        // Only the fresh dismissal survives the cleanup.
        Assert.Equal(["ins-error-1"], await dismissed.GetDismissedCodeInsightsAsync());
        Assert.Empty(manager.GetCodeInsights(fixture.OrderService, 0, 50, CodeInsightVisibility.Editor));
        // Filter false keeps the dismissed insight out of the tool window too.
        Assert.False(toolWindow.Filter(insight));

        // A refresh while it is dismissed leaves it out of the editor's index; restoring brings it back at once.
        await manager.UpdateCacheAsync(fixture.OrderService, new HostEnvironment("prod", "prod", true), Timeframe.Default(), []);
        await toolWindow.RestoreCommand.ExecuteAsync(insight);

        Assert.Empty(await dismissed.GetDismissedCodeInsightsAsync());
        // Restoring brings back the very same object, not a copy fetched again.
        Assert.Same(insight, Assert.Single(manager.GetCodeInsights(fixture.OrderService, 0, 50, CodeInsightVisibility.Editor)));
        Assert.True(toolWindow.Filter(insight));
    }

    [Fact]
    public async Task TheToolWindowFiltersByKindPriorityAndScope()
    {
        using var services = await fixture.CreateServicesAsync();
        var session = services.GetRequiredService<ISessionContext>();
        // This overload fetches for the session's environment and timeframe without naming a file.
        await services.GetRequiredService<ICodeInsightsManager>().UpdateCacheAsync(session.Environment, session.Timeframe, []);
        var toolWindow = services.GetRequiredService<CodeInsightsViewModel>();

        // Filter reads the session's scope and exclusion list when it runs, so each call sets both
        // first.
        string[] Shown(CodeInsightScope scope, CodeInsightsExclusionList exclusions)
        {
            session.CodeInsightsScope = scope;
            session.CodeInsightsExclusionList = exclusions;
            return toolWindow.CodeInsights.Where(toolWindow.Filter).Select(insight => insight.Id).Order().ToArray();
        }

        // CurrentDocument scope shows only the active document's insights.
        session.ActiveDocument = fixture.OrderService;
        Assert.Equal(["ins-error-1", "ins-vuln-1"], Shown(CodeInsightScope.EntireSolution, CodeInsightsExclusionList.Default));
        Assert.Equal(["ins-vuln-1"], Shown(CodeInsightScope.EntireSolution, CodeInsightsExclusionList.ErrorTracking));
        Assert.Equal(["ins-error-1"], Shown(CodeInsightScope.EntireSolution, CodeInsightsExclusionList.CodeVulnerability));
        // The high priority exclusion hides both, so each of them counts as high priority;
        // current-document scope then keeps only the error in OrderService.
        Assert.Empty(Shown(CodeInsightScope.EntireSolution, CodeInsightsExclusionList.HighPriority));
        Assert.Equal(["ins-error-1"], Shown(CodeInsightScope.CurrentDocument, CodeInsightsExclusionList.None));
    }

    [Fact]
    public async Task AnInsightOpenedFromALinkOpensItsSolutionAndGoesToItsLine()
    {
        using var services = await fixture.CreateServicesAsync();
        var visualStudio = (FakeVisualStudio)services.GetRequiredService<IVisualStudioService>();
        var git = (FakeGitService)services.GetRequiredService<IGitService>();
        var viewModel = services.GetRequiredService<OpenCodeInsightViewModel>();
        viewModel.CodeInsightId = "ins-error-1";
        viewModel.OrganizationId = "ORG-1";
        // The solution starts closed so that mapping has to wait for the solution message.
        git.IsSolutionOpen = false;

        // The insight is read before its solution is open, so its target is mapped once the solution opens.
        await viewModel.InitializeAsync();
        git.IsSolutionOpen = true;
        // The message starts the mapping in the background; the test waits until the target can be
        // opened.
        viewModel.Receive(new SolutionChangedMessage(true));
        var target = viewModel.CodeInsight.Attributes.Targets[0];
        await InsightsFixture.WaitUntilAsync(() => target.CanGoToTarget);
        await viewModel.GoToTargetCommand.ExecuteAsync(target);
        viewModel.CopyStackTraceCommand.Execute(null);

        Assert.Equal("Acme", viewModel.OrganizationName);
        // The fake records the solution being opened before the file at the insight's line.
        Assert.Equal([visualStudio.Solution, $"{fixture.OrderService}:41"], visualStudio.Opened);
        Assert.StartsWith("at Shop.Orders.OrderService.PlaceOrder", ((FakeClipboard)services.GetRequiredService<IClipboardService>()).Text);
    }

    [Fact]
    public async Task AnInsightAddedByHandIsShownAtItsLocalLine()
    {
        using var services = await fixture.CreateServicesAsync();
        var viewModel = services.GetRequiredService<AddCodeInsightViewModel>();
        viewModel.LocalFilePath = fixture.OrderService;
        viewModel.LocalLineNumber = 7;

        // AddCommand runs at once, so the insight is in the manager's index right after Execute.
        viewModel.AddCommand.Execute(null);

        var insight = Assert.Single(services.GetRequiredService<ICodeInsightsManager>().GetCodeInsights(fixture.OrderService, 7, 7, CodeInsightVisibility.Editor));
        // An insight added by hand gets High priority.
        Assert.Equal(CodeInsightPriority.High, insight.Attributes.Priority);
    }

    /// <summary>
    /// The least the adornment needs: a tag that only carries the insights to show.
    /// </summary>
    private sealed record InsightsTag(IReadOnlyCollection<CodeInsight> CodeInsights) : ICodeInsightsAdornmentTag;
}
