// Stand-in for the Community.VisualStudio.Toolkit VS facade: the entry points the extension calls, each answered
// through the Visual Studio SDK's global service providers.
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Community.VisualStudio.Toolkit;

public static class VS
{
    public static InfoBarFactory InfoBar { get; } = new();

    public static MessageBoxService MessageBox { get; } = new();

    public static DocumentService Documents { get; } = new();

    public static CommandService Commands { get; } = new();

    public static ShellServices Services { get; } = new();

    public static WindowService Windows { get; } = new();

    public static Task<TInterface> GetServiceAsync<TService, TInterface>()
        where TInterface : class
    {
        return AsyncServiceProvider.GlobalProvider.GetServiceAsync<TService, TInterface>();
    }

    /// <summary>Throws when Visual Studio does not offer the service.</summary>
    public static TInterface GetRequiredService<TService, TInterface>()
        where TInterface : class
    {
        return ServiceProvider.GlobalProvider.GetService<TService, TInterface>(throwOnFailure: true);
    }
}

public sealed class MessageBoxService
{
    /// <summary>Shows a message box from any thread and gives the button the user chose.</summary>
    public VSConstants.MessageBoxResult Show(string message, string title, OLEMSGICON icon, OLEMSGBUTTON buttons, OLEMSGDEFBUTTON defaultButton)
    {
        return ThreadHelper.JoinableTaskFactory.Run(async () =>
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            return (VSConstants.MessageBoxResult)VsShellUtilities.ShowMessageBox(ServiceProvider.GlobalProvider, message, title, icon, buttons, defaultButton);
        });
    }
}

public sealed class CommandService
{
    /// <summary>
    /// Runs the command with this canonical name (e.g. "Edit.GoTo"), passing <paramref name="argument"/> as its
    /// input. False when no command has the name or the command does not run.
    /// </summary>
    public async Task<bool> ExecuteAsync(string name, string argument = "")
    {
        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
        var names = await VS.GetServiceAsync<SVsCmdNameMapping, IVsCmdNameMapping>();
        if (names is null || ErrorHandler.Failed(names.MapNameToGUIDID(name, out var commandSet, out var id)))
        {
            return false;
        }

        var dispatcher = await VS.GetServiceAsync<SUIHostCommandDispatcher, IOleCommandTarget>();
        var input = IntPtr.Zero;
        try
        {
            if (!string.IsNullOrEmpty(argument))
            {
                // Room for one VARIANT on 32 and 64 bit.
                input = Marshal.AllocCoTaskMem(24);
                Marshal.GetNativeVariantForObject(argument, input);
            }

            return ErrorHandler.Succeeded(dispatcher.Exec(ref commandSet, id, (uint)OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, input, IntPtr.Zero));
        }
        finally
        {
            if (input != IntPtr.Zero)
            {
                VariantClear(input);
                Marshal.FreeCoTaskMem(input);
            }
        }
    }

    [DllImport("oleaut32.dll")]
    private static extern int VariantClear(IntPtr variant);
}

public sealed class ShellServices
{
    public Task<IVsAppCommandLine> GetAppCommandLineAsync() => VS.GetServiceAsync<SVsAppCommandLine, IVsAppCommandLine>();
}
