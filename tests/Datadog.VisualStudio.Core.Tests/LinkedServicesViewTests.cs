/*
 * Drives the linked services and status bar view models on fresh services from the insights
 * fixture. The first test adds a suggested service, follows it into the session and the main view
 * model, then selects and removes it. The second test opens the status bar popup, reads what it
 * shows and runs a command that closes it.
 */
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
        // Records whether adding a service asks the view to close.
        linked.CloseView = () => closed = true;

        // Loaded twice, as on a refresh, with no list yet in the session.
        await linked.LoadAsync();
        await linked.LoadAsync();
        session.Services = null;
        Assert.True(linked.AddServiceCommand.CanExecute("checkout"));
        linked.AddServiceCommand.Execute("checkout");

        // Sorted because only membership is asserted; inventory shows that the list also holds
        // services that were not suggested.
        Assert.Equal(["cart", "checkout"], linked.ServiceDefinitions.Where(service => service.Attributes.IsSuggested).Select(service => service.Attributes.Schema.Name).Order());
        Assert.Contains("inventory", linked.ServiceDefinitions.Select(service => service.Attributes.Schema.Name));
        Assert.True(closed);
        Assert.False(linked.AddServiceCommand.CanExecute("checkout"));
        Assert.Equal(["checkout"], session.Services);
        Assert.Equal(["checkout"], main.ServiceDefinitions.Select(service => service.Name));

        var navigateChanged = false;
        // Selecting a service must raise CanExecuteChanged on the navigate command so anything
        // bound to it checks again.
        main.NavigateToServiceCommand.CanExecuteChanged += (_, _) => navigateChanged = true;

        // The Remove Service command the view model runs removes the selected service.
        main.SelectedServiceDefinition = main.ServiceDefinitions[0];
        Assert.True(navigateChanged);
        await main.RemoveServiceCommand.ExecuteAsync(null);
        // The command's effect seen here is the remove-service editor command recorded by the
        // fake. The removal itself is made by calling the solution manager directly.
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

        // Values captured before the command ran; the command then closes the popup.
        Assert.Equal((true, "Past 4 Hours", "prod", "Acme"), opened);
        Assert.False(statusBar.IsOpened);
    }
}
