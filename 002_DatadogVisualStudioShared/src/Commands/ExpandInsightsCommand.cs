/*
 * Expands the code insights view on demand, using the same injected view instance on every run.
 * The command is enabled only while a solution is open and the user is signed in, and this is
 * checked each time the shell queries its state.
 */
using System;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.ExpandInsightsCommand, Inject = true)]
internal class ExpandInsightsCommand : BaseDICommand
{
    private readonly ICodeInsightsView view;
    private readonly ISessionContext session;

    public ExpandInsightsCommand(DIToolkitPackage package, ICodeInsightsView view, ISessionContext session)
        : base(package)
    {
        this.view = view;
        this.session = session;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        // Acts on the view directly; the sign-in and solution checks live only in
        // BeforeQueryStatus.
        view.Expand();
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;
    }
}
