/*
 * Drives the continuous profiler view model through the tool window's chain of selections, using
 * services built by the fixture, then checks the top functions, one function's caller and callee
 * trees, and navigation to its source. Each command relies on the selection the command before it
 * made, so they must run in the order shown. ProfilingViewModel is then opened on the same
 * service, environment, profile type and function with no timeframe set, and must give the same
 * results. A final profile reload must drop the old trees.
 */
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(InsightsCollection.Name)]
public class ProfilerTests(InsightsFixture fixture)
{
    [Fact]
    public async Task TheProfilerShowsAServicesTopFunctionsTheirCallTreesAndGoesToTheirSource()
    {
        using var services = await fixture.CreateServicesAsync();
        // Limiting the session to this one service is why the profiler ends up with "checkout"
        // selected.
        services.GetRequiredService<ISessionContext>().Services = ["checkout"];
        // The cast relies on the fixture registering FakeSymbolLocator, whose Visited list records
        // each navigation.
        var symbols = (FakeSymbolLocator)services.GetRequiredService<ISymbolLocator>();
        var profiler = services.GetRequiredService<ContinuousProfilerViewModel>();

        // The tool window's selections, each loading the next list.
        await profiler.InitializeAsync();
        profiler.GetTimeframesCommand.Execute(null);
        await profiler.GetServicesCommand.ExecuteAsync(null);
        await profiler.GetProfileAnalyticsCommand.ExecuteAsync(null);
        await profiler.GetProfileTypesCommand.ExecuteAsync(null);
        var top = profiler.TopFunctions.First();
        await profiler.InitializeCallerHierarchyCommand.ExecuteAsync(top);
        await profiler.InitializeCalleeHierarchyCommand.ExecuteAsync(top);
        profiler.SelectedTopFunction = top;
        // GoToSelectedTopFunction is not awaited, so the test polls until the locator has recorded
        // a visit before it asserts.
        profiler.GoToSelectedTopFunction();
        await InsightsFixture.WaitUntilAsync(() => symbols.Visited.Count > 0);

        Assert.Equal(("prod", "checkout", "cpu"), (profiler.SelectedEnvironment.Slug, profiler.SelectedService, profiler.SelectedProfileType.Id));
        Assert.Equal(["OrderService.ValidateCart", "OrderService.PlaceOrder", "Monitor.Enter"], profiler.TopFunctions.Select(function => profiler.Profile.GetFrameName(function.Frames.First())));
        Assert.Equal(["OrderService.PlaceOrder"], profiler.CallerHierarchy.Single().Frames.Select(profiler.Profile.GetFrameName));
        Assert.Empty(profiler.CalleeHierarchy.Single().Frames);
        Assert.Equal(["OrderService.ValidateCart"], symbols.Visited);

        // The profiling view opened on the same service and function, before any timeframe was chosen.
        services.GetRequiredService<ISessionContext>().Timeframe = null;
        var profiling = services.GetRequiredService<ProfilingViewModel>();
        await profiling.InitializeAsync("checkout", "prod", "cpu", top.Key);

        // Comparing keys and not instances allows the two view models to build their own function
        // objects.
        Assert.Equal(profiler.TopFunctions.Select(function => function.Key), profiling.TopFunctions.Select(function => function.Key));
        Assert.True(profiling.TopFunctions.First().CanGoToSource);
        Assert.Equal(profiler.CallerHierarchy.Single().TotalValue, profiling.CallerHierarchy.Single().TotalValue);

        // A new profile leaves no call tree of the old one.
        await profiler.GetProfileCommand.ExecuteAsync(null);
        // NotSame shows that the top functions were rebuilt for the new profile.
        Assert.NotSame(top, profiler.TopFunctions.First());
        // Because of the ??, this passes only when both the caller and the callee trees are null.
        Assert.Null(profiler.CallerHierarchy ?? profiler.CalleeHierarchy);
    }
}
