// Stand-in for the Community.VisualStudio.Toolkit dependency-injection command base: one menu command, created
// through the package's container, that runs its handlers over the Visual Studio SDK's OleMenuCommand.
using System.ComponentModel.Design;
using System.Reflection;
using Microsoft.VisualStudio.Shell;

namespace Community.VisualStudio.Toolkit.DependencyInjection.Core;

public abstract class BaseDICommand
{
    protected BaseDICommand(DIToolkitPackage package)
    {
        Package = package;
        var attribute = GetType().GetCustomAttribute<CommandAttribute>()
            ?? throw new InvalidOperationException($"{GetType().FullName} has no [Command] attribute.");
        var commandSet = attribute.Guid == Guid.Empty ? package.GetType().GUID : attribute.Guid;
        Command = new OleMenuCommand(Execute, null, (_, e) => BeforeQueryStatus(e), new CommandID(commandSet, attribute.Id));
    }

    protected DIToolkitPackage Package { get; }

    /// <summary>The command the package adds to the menu command service.</summary>
    public OleMenuCommand Command { get; }

    /// <summary>
    /// Runs <see cref="ExecuteAsync"/> on the package's joinable task factory; a failure is logged. Visual Studio
    /// reads an OutValue answer when this returns, so a command whose arguments carry one runs to its end first.
    /// </summary>
    protected virtual void Execute(object sender, EventArgs e)
    {
        var args = e as OleMenuCmdEventArgs ?? new OleMenuCmdEventArgs(null, IntPtr.Zero);
        var task = Package.JoinableTaskFactory.RunAsync(async () =>
        {
            try
            {
                await ExecuteAsync(args);
            }
            catch (Exception ex)
            {
                await ex.LogAsync();
            }
        });
        if (args.OutValue != IntPtr.Zero)
        {
            task.Join();
        }
    }

    protected virtual Task ExecuteAsync(OleMenuCmdEventArgs e) => Task.CompletedTask;

    protected virtual void BeforeQueryStatus(EventArgs e)
    {
    }
}
