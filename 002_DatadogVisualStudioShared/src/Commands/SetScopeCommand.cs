/*
 * Reads and writes the code insights scope held in the session context, for a scope drop-down. A
 * query writes the current scope as title-cased text. A selection converts the chosen text back
 * into a CodeInsightScope, marks the session dirty and broadcasts a refresh message for the code
 * insights view. The command is enabled only with an open solution and a signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Humanizer;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandSetScope, PackageIds.SetScopeCommand, Inject = true)]
internal class SetScopeCommand : BaseDICommand
{
    private ISessionContext _sessionContext;
    private readonly ILogger<SetScopeCommand> logger;
    private readonly ITelemetryClient telemetry;

    public SetScopeCommand(DIToolkitPackage package, ILogger<SetScopeCommand> logger, ISessionContext session, ITelemetryClient telemetry)
        : base(package)
    {
        _sessionContext = session;
        this.logger = logger;
        this.telemetry = telemetry;
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        Command.Enabled = _sessionContext.IsSolutionOpen && _sessionContext.IsSignedIn;
    }

    protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        try
        {
            // A query for the displayed value. An unset scope is switched to the entire solution
            // and marked dirty, and in that case nothing is written to OutValue.
            if (e.OutValue != IntPtr.Zero)
            {
                if (this._sessionContext.CodeInsightsScope == CodeInsightScope.None)
                {
                    this._sessionContext.CodeInsightsScope = CodeInsightScope.EntireSolution;
                    this._sessionContext.IsDirty = true;
                }
                else
                {
                    // Humanize with title casing turns an enum name into spaced words, so
                    // EntireSolution becomes "Entire Solution".
                    Marshal.GetNativeVariantForObject(_sessionContext.CodeInsightsScope.Humanize(LetterCasing.Title), e.OutValue);
                }
            }
            else if (e.InValue is string stringValue && !string.IsNullOrEmpty(stringValue))
            {
                // Recorded before the conversion, so telemetry gets the raw text even if
                // DehumanizeTo fails below.
                telemetry.AddAction("CodeInsightsScopeChanged", "Background", attributes: new Dictionary<string, object> { { "scope", stringValue } });
                // Reverses Humanize, so "Entire Solution" maps back to EntireSolution. Text that
                // matches no member throws into the catch and leaves the scope unchanged.
                _sessionContext.CodeInsightsScope = stringValue.DehumanizeTo<CodeInsightScope>();
                _sessionContext.IsDirty = true;

                // Sent after the scope and dirty flag are set, so receivers see the new value.
                WeakReferenceMessenger.Default.Send<RefreshCodeInsightsViewMessage>();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while selecting code insights scope.");
        }

        // All the work above is synchronous, and every path returns the completed task.
        return Task.CompletedTask;
    }
}
