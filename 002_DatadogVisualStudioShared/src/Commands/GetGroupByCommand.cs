/*
 * Supplies the list for the code insights group-by drop-down. The list is filled from the keys of
 * Consts.GroupByOptions and marshalled into the shell's output VARIANT. The command is enabled
 * only with an open solution and a signed-in user.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Services;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandGetList, PackageIds.GetGroupByCommand, Inject = true)]
internal class GetGroupByCommand : BaseDICommand
{
    private ILogger<GetGroupByCommand> _logger;
    private ISessionContext _sessionContext;
    private readonly ICodeInsightsManager codeInsightsManager;

    public GetGroupByCommand(DIToolkitPackage package, ILogger<GetGroupByCommand> logger, ISessionContext session, ICodeInsightsManager codeInsightsManager)
        : base(package)
    {
        _logger = logger;
        _sessionContext = session;
        this.codeInsightsManager = codeInsightsManager;
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        Command.Enabled = _sessionContext.IsSolutionOpen && _sessionContext.IsSignedIn;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        // Returns unless this is a list request: the arguments must be OleMenuCmdEventArgs with no
        // input value and a non-zero output pointer. A selection call that carries an InValue is
        // ignored here.
        if (e is not OleMenuCmdEventArgs ev || ev.InValue is not null || ev.OutValue == IntPtr.Zero)
        {
            return;
        }

        try
        {
            // Only the keys are sent; the dictionary's values never reach the shell. The list
            // order follows the dictionary's key enumeration.
            string[] groupByOptions = Consts.GroupByOptions.Keys
                .ToArray();

            Marshal.GetNativeVariantForObject(groupByOptions, ev.OutValue);
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so the output may be left unwritten.
            _logger.LogError(ex, "Failed to execute command 'GetInsightsGroupByCommand'.");
        }
    }
}
