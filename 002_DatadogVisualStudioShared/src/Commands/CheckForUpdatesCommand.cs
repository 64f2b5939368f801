using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace Datadog.VisualStudio.Shared.Commands;

/// <summary>
/// <para>We need the Command Id, and the guid that the Command belongs to.</para>
/// <para>You can only have one <see cref="CommandAttribute"/> per Command class.</para>
/// </summary>
[Command(PackageIds.CheckForUpdatesCommand)]
internal class CheckForUpdatesCommand : BaseDICommand
{
    /// <summary>
    /// Command that checks for analysis updates through the injected manager.
    /// </summary>
    private readonly IStaticAnalysisManager manager;

    /// <summary>
    /// This constructor has a DIToolkitPackage, and any interfaces you want to inject starting from position 2.
    /// </summary>
    public CheckForUpdatesCommand(DIToolkitPackage package, IStaticAnalysisManager manager)
        : base(package)
    {
        this.manager = manager;
    }

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        // Switches off the UI thread before the update check so the editor stays responsive.
        await TaskScheduler.Default;
        await manager.CheckForUpdatesAsync();
    }
}
