// Stand-in for the Community.VisualStudio.Toolkit service provider types: the package's container, offered to the
// rest of Visual Studio as the service SToolkitServiceProvider<TPackage>.
namespace Community.VisualStudio.Toolkit.DependencyInjection.Core;

/// <summary>The container built by <see cref="DIToolkitPackage{TPackage}"/>.</summary>
public interface IToolkitServiceProvider<TPackage> : IServiceProvider
{
}

/// <summary>The service type under which the package proffers its <see cref="IToolkitServiceProvider{TPackage}"/>.</summary>
public sealed class SToolkitServiceProvider<TPackage>
{
}

internal sealed class ToolkitServiceProvider<TPackage> : IToolkitServiceProvider<TPackage>
{
    private readonly IServiceProvider services;

    public ToolkitServiceProvider(IServiceProvider services) => this.services = services;

    public object GetService(Type serviceType) => services.GetService(serviceType);
}
