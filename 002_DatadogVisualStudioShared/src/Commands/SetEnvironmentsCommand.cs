/*
 * Backs an environment combo box. Visual Studio calls ExecuteAsync either to read the current
 * value, with OutValue set, or to apply a selection, with InValue set. Reading returns the session
 * environment's name. Applying looks the name up through a secured client on a background thread,
 * stores the result in the session, records telemetry and broadcasts EnvironmentChangedMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageIds.SetEnvironmentsCommand)]
internal class SetEnvironmentsCommand : BaseDICommand
{
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly ITelemetryClient telemetry;
    private readonly IDatadogClientFactory datadogClientFactory;

    public SetEnvironmentsCommand(DIToolkitPackage package, ILogger logger, ISessionContext session, IDatadogClientFactory datadogClientFactory, ITelemetryClient telemetry)
        : base(package)
    {
        this.logger = logger;
        this.session = session;
        this.telemetry = telemetry;
        this.datadogClientFactory = datadogClientFactory;
    }

    protected override void BeforeQueryStatus(EventArgs e)
        => Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        try
        {
            if (e.OutValue != IntPtr.Zero)
            {
                // get current value
                Marshal.GetNativeVariantForObject(session.Environment?.Name, e.OutValue);
            }
            else
            {
                // called to change the value
                if (e.InValue is string environment)
                {
                    // Moves off the UI thread before the lookup. The rest of the method, including
                    // the message send, continues on the thread pool.
                    await TaskScheduler.Default;

                    // The client is disposed when this block ends, after the lookup and
                    // notifications.
                    using var client = datadogClientFactory.CreateSecuredClient();
                    var env = await client.GetEnvironmentAsync(environment);
                    // Assigned only after the lookup returns, so a throwing lookup leaves the
                    // previous environment in place.
                    session.Environment = env;
                    session.IsDirty = true;

                    telemetry.AddAction("EnvironmentChanged", "Background", TelemetryActionType.Select);
                    WeakReferenceMessenger.Default.Send(new EnvironmentChangedMessage(env));
                }
            }
        }
        catch (Exception ex)
        {
            // Failures, including a failed lookup, are logged and not rethrown.
            logger.LogInformation(ex, "Failed to select environment.");
        }
    }
}
