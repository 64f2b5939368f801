/*
 * Supplies the item list for an environment drop-down. It fetches environment names from the
 * Datadog API and writes them into the shell's output VARIANT. A static flag marks a fetch in
 * progress. While the flag is set, callers get a single "Loading..." entry instead of starting a
 * second fetch. Failures are logged and swallowed.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands;

[Command(PackageGuids.CommandGetList, PackageIds.GetEnvironmentsCommand, Inject = true)]
internal class GetEnvironmentsCommand : BaseDICommand
{
    /// <summary>
    /// Because this is static, it guards across every instance of the command. The finally below
    /// resets it, so a failed fetch does not leave it set.
    /// </summary>
    private static bool isLoading;
    private readonly ILogger<GetEnvironmentsCommand> logger;
    private readonly IDatadogClientFactory datadogClientFactory;

    public GetEnvironmentsCommand(DIToolkitPackage package, ILogger<GetEnvironmentsCommand> logger, IDatadogClientFactory datadogClientFactory)
        : base(package)
    {
        this.logger = logger;
        this.datadogClientFactory = datadogClientFactory;
    }

    protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
    {
        // A list request has no input value and a non-zero output pointer. Any other call does
        // nothing here.
        if (e.InValue is null)
        {
            if (e.OutValue != IntPtr.Zero)
            {
                try
                {
                    if (!isLoading)
                    {
                        isLoading = true;
                        // The placeholder is written before the network call, so OutValue already
                        // holds a one-item list if the fetch throws.
                        Marshal.GetNativeVariantForObject(new[] { "Loading..." }, e.OutValue);

                        try
                        {
                            using (IDatadogClient client = this.datadogClientFactory.CreateSecuredClient())
                            {
                                string[] environments = (await client.GetEnvironmentsAsync())
                                    .Select(env => env.Name)
                                    .ToArray();

                                // Only each environment's Name is sent. For example, environments
                                // named "prod" and "staging" become the array ["prod", "staging"].
                                Marshal.GetNativeVariantForObject(environments, e.OutValue);
                            }
                        }
                        finally
                        {
                            isLoading = false;
                        }
                    }
                    else
                    {
                        Marshal.GetNativeVariantForObject(new[] { "Loading..." }, e.OutValue);
                    }
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Failed to get environments.");
                }
            }
        }
    }
}
