// Stand-in for the Community.VisualStudio.Toolkit dependency-injection packages: builds a Microsoft.Extensions
// container from the package's registrations and creates the package's commands through it.
using System.ComponentModel.Design;
using System.Reflection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Shell;

namespace Community.VisualStudio.Toolkit.DependencyInjection;

/// <summary>What every command receives: the package that created it.</summary>
public abstract class DIToolkitPackage : ToolkitPackage
{
}

/// <summary>
/// On load: registers the package as the <see cref="DIToolkitPackage"/> the commands take, every
/// <c>[Command(Inject = true)]</c> class and what <see cref="InitializeServices"/> adds; builds the container and proffers it as
/// <see cref="SToolkitServiceProvider{TPackage}"/>; then, on the main thread, creates every <c>[Command]</c> class of
/// the package's assembly through the container and adds it to the menu command service.
/// </summary>
public abstract class DIToolkitPackage<TPackage> : DIToolkitPackage
    where TPackage : AsyncPackage
{
    protected virtual void InitializeServices(IServiceCollection services)
    {
    }

    protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
    {
        await base.InitializeAsync(cancellationToken, progress);

        var commandTypes = GetType().Assembly.GetTypes()
            .Where(type => !type.IsAbstract && typeof(BaseDICommand).IsAssignableFrom(type))
            .Select(type => (Type: type, Attribute: type.GetCustomAttribute<CommandAttribute>()))
            .Where(command => command.Attribute is not null)
            .ToList();

        var services = new ServiceCollection();
        services.AddSingleton<DIToolkitPackage>(this);
        foreach (var command in commandTypes.Where(command => command.Attribute.Inject))
        {
            services.AddSingleton(command.Type);
        }

        InitializeServices(services);

        var provider = services.BuildServiceProvider();
        var toolkitProvider = new ToolkitServiceProvider<TPackage>(provider);
        AddService(typeof(SToolkitServiceProvider<TPackage>), (_, _, _) => Task.FromResult<object>(toolkitProvider), promote: true);

        // Commands may take views, which WPF creates only on the main thread.
        await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        var commandService = (IMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
        foreach (var command in commandTypes)
        {
            var instance = (BaseDICommand)(provider.GetService(command.Type) ?? ActivatorUtilities.CreateInstance(provider, command.Type));
            commandService.AddCommand(instance.Command);
        }
    }
}
