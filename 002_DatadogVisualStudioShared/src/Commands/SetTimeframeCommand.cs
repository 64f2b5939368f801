/*
 * Backs the timeframe combo box. It answers queries with the session timeframe's Token and applies
 * selections parsed by Timeframe.TryParse. A valid selection replaces the session timeframe, marks
 * the session dirty, records telemetry and sends TimeframeChangedMessage. Errors are logged, and
 * the method always returns a completed task.
 */
using System;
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
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageIds.SetTimeframeCommand)]
internal class SetTimeframeCommand : BaseDICommand
{
    private ISessionContext session;
    private readonly ILogger logger;
    private readonly ITelemetryClient telemetry;

    public SetTimeframeCommand(DIToolkitPackage package, ILogger logger, ISessionContext session, ITelemetryClient telemetry)
        : base(package)
    {
        this.session = session;
        this.logger = logger;
        this.telemetry = telemetry;
    }

    protected override void BeforeQueryStatus(EventArgs e)
        => Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;

    protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        try
        {
            if (e.OutValue != IntPtr.Zero)
            {
                // With no timeframe yet, a default is stored and marked dirty. This call writes
                // nothing to OutValue, and later queries take the else branch and report the
                // default's Token.
                if (session.Timeframe == null)
                {
                    session.Timeframe = Timeframe.Default();
                    session.IsDirty = true;
                }
                else
                {
                    Marshal.GetNativeVariantForObject(session.Timeframe.Token, e.OutValue);
                }
            }
            else
            {
                // Null, empty and unparseable values are ignored, leaving the session timeframe
                // unchanged.
                if (e.InValue is string value && !string.IsNullOrEmpty(value) && Timeframe.TryParse(value, out var timeframe))
                {
                    session.Timeframe = timeframe;
                    session.IsDirty = true;

                    // Telemetry and the change message follow only a successful parse, after the
                    // session is updated.
                    telemetry.AddAction("TimeframeChanged", "Background", TelemetryActionType.Select);
                    WeakReferenceMessenger.Default.Send(new TimeframeChangedMessage(timeframe));
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while selecting the timeframe.");
        }

        return Task.CompletedTask;
    }
}
