/*
 * Prepares the static analysis manager when its command runs. InitializeAsync completes before
 * CheckConfigurationAsync starts, and the two calls are timed as one telemetry action. If either
 * call throws, the error is recorded on the action and logged instead of reaching the command
 * host.
 */
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.Telemetry;
using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.Shell;
using System;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Datadog.VisualStudio.Shared.Commands
{
    [Command(PackageIds.InitializeStaticAnalyzerCommand)]
    internal class InitializeStaticAnalyzerCommand : BaseDICommand
    {
        private readonly ILogger logger;
        private readonly IStaticAnalysisManager staticAnalysis;
        private readonly ITelemetryClient telemetry;

        public InitializeStaticAnalyzerCommand(DIToolkitPackage package, ILogger logger, IStaticAnalysisManager manager, ITelemetryClient telemetry)
            : base(package)
        {
            this.logger = logger;
            this.staticAnalysis = manager;
            this.telemetry = telemetry;
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            var action = telemetry.StartAction("Initialize", "StaticAnalysis");

            try
            {
                // If this call throws, CheckConfigurationAsync and StopAction are both skipped,
                // and the catch block ends the action with the error.
                await staticAnalysis.InitializeAsync();
                await staticAnalysis.CheckConfigurationAsync();

                telemetry.StopAction(action);
            }
            catch (Exception ex)
            {
                telemetry.StopActionWithError(action, "Failed to initialize static analysis.", ex);
                logger.LogError(ex, "Failed to initialize static analysis.");
            }
        }
    }
}
