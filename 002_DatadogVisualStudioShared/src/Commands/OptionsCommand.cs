/*
 * Opens the options page for UserSettingsPage when the command runs.
 */
using System;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Shared.Views;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandListStyle, PackageIds.OptionsCommand, Inject = true)]
internal class OptionsCommand : BaseDICommand
{
    /// <summary>
    /// Kept because ShowOptionPage is called on the package; the base class receives the same
    /// instance.
    /// </summary>
    private readonly DIToolkitPackage package;

    public OptionsCommand(DIToolkitPackage package)
        : base(package)
    {
        this.package = package;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        package.ShowOptionPage(typeof(UserSettingsPage));
    }
}
