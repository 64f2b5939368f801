/*
 * Supplies the timeframe drop-down's list from Timeframe.SupportedTimeframes. It uses the same
 * list-request check as the other list commands.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandGetList, PackageIds.GetTimeframeCommand, Inject = true)]
internal class GetTimeframeCommand : BaseDICommand
{
    private readonly ILogger<GetTimeframeCommand> logger;
    /// <summary>
    /// Copied into an array once, when the type is first used, and that same array is marshalled on
    /// every request. The list therefore reflects SupportedTimeframes as it was at that moment.
    /// </summary>
    private static readonly string[] timeframes = Timeframe.SupportedTimeframes.ToArray();

    public GetTimeframeCommand(DIToolkitPackage package, ILogger<GetTimeframeCommand> logger)
        : base(package)
    {
        this.logger = logger;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        if (e is not OleMenuCmdEventArgs ev || ev.InValue is not null || ev.OutValue == IntPtr.Zero)
        {
            return;
        }

        try
        {
            Marshal.GetNativeVariantForObject(timeframes, ev.OutValue);
        }
        catch (Exception ex)
        {
            // Marshalling errors are logged and the output is left unwritten.
            logger.LogError(ex, "Failed to get timeframes");
        }
    }
}
