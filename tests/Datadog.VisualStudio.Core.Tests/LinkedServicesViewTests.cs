using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Core.Tests;

[Collection(InsightsCollection.Name)]
public class LinkedServicesViewTests(InsightsFixture fixture)
{
    [Fact]
    public async Task AServiceSuggestedForTheSolutionsRepositoryIsLinkedAndUnlinked()
    {
        using var services = await fixture.CreateServicesAsync();
        var session = services.GetRequiredService<ISessionContext>();
        var main = services.GetRequiredService<MainViewModel>();
        var linked = services.GetRequiredService<LinkedServicesViewModel>();
        var closed = false;
        linked.CloseView = () => closed = true;

        await linked.LoadAsync();
        linked.AddServiceCommand.Execute("checkout");

        Assert.Equal(["cart", "checkout"], linked.ServiceDefinitions.Where(service => service.Attributes.IsSuggested).Select(service => service.Attributes.Schema.Name).Order());
        Assert.Contains("inventory", linked.ServiceDefinitions.Select(service => service.Attributes.Schema.Name));
        Assert.True(closed);
        Assert.False(linked.AddServiceCommand.CanExecute("checkout"));
        Assert.Equal(["checkout"], session.Services);
        Assert.Equal(["checkout"], main.ServiceDefinitions.Select(service => service.Name));

        // The Remove Service command the view model runs removes the selected service.
        main.SelectedServiceDefinition = main.ServiceDefinitions[0];
        await main.RemoveServiceCommand.ExecuteAsync(null);
        services.GetRequiredService<ISolutionManager>().RemoveService(main.SelectedServiceDefinition.Name);

        Assert.Contains("Datadog.RemoveService", ((FakeVisualStudio)services.GetRequiredService<IVisualStudioService>()).Opened);
        Assert.Empty(session.Services);
        Assert.Empty(main.ServiceDefinitions);
    }

    [Fact]
    public async Task TheStatusBarShowsTheSessionAndRunsACommand()
    {
        using var services = await fixture.CreateServicesAsync();
        var statusBar = services.GetRequiredService<StatusBarViewModel>();

        statusBar.OpenPopupCommand.Execute(null);
        var opened = (statusBar.IsOpened, statusBar.Timeframe, statusBar.Environment, statusBar.Organization);
        await statusBar.ExecuteCommand.ExecuteAsync("Datadog.SelectEnvironment");

        Assert.Equal((true, "Past 4 Hours", "prod", "Acme"), opened);
        Assert.False(statusBar.IsOpened);
    }
}
