/*
 * Backs the group-by combo box of the code insights view. A query, with OutValue and no InValue,
 * reports the session's grouping, and it first regroups the view if the session value changed
 * since the last call. A new string selection updates the session and the view. currentGroupBy
 * caches the value last applied so the view is regrouped only on change. Consts.GroupByOptions
 * maps each accepted name to the dimension id the view groups by.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageIds.SetGroupByCommand)]
internal class SetGroupByCommand : BaseDICommand
{
    private ILogger logger;
    private ICodeInsightsView view;
    private ISessionContext session;
    /// <summary>
    /// Starts null, so the first query applies the session value to the view unless that value is
    /// also null.
    /// </summary>
    private string currentGroupBy;

    public SetGroupByCommand(DIToolkitPackage package, ILogger logger, ICodeInsightsView view, ISessionContext session)
        : base(package)
    {
        this.logger = logger;
        this.view = view;
        this.session = session;
    }

    protected override void BeforeQueryStatus(EventArgs e) => Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;

    /// <summary>
    /// Runs synchronously and returns a completed task. Errors are logged.
    /// </summary>
    protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        try
        {
            Execute(e);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to execute command 'SetInsightsGroupByCommand'.");
        }

        return Task.CompletedTask;
    }

    private void Execute(OleMenuCmdEventArgs e)
    {
        if (e.InValue == null && e.OutValue != IntPtr.Zero)
        {
            // Picks up a session value that was set outside this command.
            if (currentGroupBy != session.CodeInsightsGroupBy)
            {
                currentGroupBy = session.CodeInsightsGroupBy;
                // A name missing from GroupByOptions is still cached and reported, but it leaves
                // the view's grouping as it was.
                if (Consts.GroupByOptions.TryGetValue(session.CodeInsightsGroupBy, out var dimensionId))
                {
                    view.GroupBy(dimensionId);
                }
            }

            Marshal.GetNativeVariantForObject(currentGroupBy, e.OutValue);
        }
        else
        {
            // Ignores non-strings, the value already in effect, and names missing from
            // GroupByOptions. The cache, session and view are updated together only for a new
            // known name.
            if (e.InValue is string groupBy && groupBy != session.CodeInsightsGroupBy && Consts.GroupByOptions.TryGetValue(groupBy, out var dimensionId))
            {
                currentGroupBy = groupBy;
                session.CodeInsightsGroupBy = groupBy;
                session.IsDirty = true;
                view.GroupBy(dimensionId);
            }
        }
    }
}
