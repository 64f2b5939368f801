/*
 * Supplies the scope choices "Entire Solution" and "Current Document" to a Visual Studio dropdown
 * that queries this command for its items.
 */
using System;
using System.Runtime.InteropServices;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.GetScopeCommand)]
    internal class GetScopeCommand : BaseDICommand
    {
        private readonly ILogger logger;
        private readonly string[] scopes;

        public GetScopeCommand(DIToolkitPackage package, ILogger logger)
            : base(package)
        {
            this.logger = logger;
            scopes = new[] { "Entire Solution", "Current Document" };
        }

        protected override void Execute(object sender, EventArgs e)
        {
            // The command acts only on a list request, where the host passes no input and a
            // non-zero output pointer. Any other call returns without writing anything.
            if (e is not OleMenuCmdEventArgs args ||
                (args.InValue != null) ||
                (args.OutValue == IntPtr.Zero))
            {
                return;
            }

            try
            {
                // Marshals the two-element string array as a native VARIANT into the memory at
                // OutValue. A marshaling exception is logged and is not rethrown.
                Marshal.GetNativeVariantForObject(scopes, args.OutValue);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to get code insights scopes.");
            }
        }
    }
}
