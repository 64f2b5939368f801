/*
 * A Quartz job that refreshes the code insights cache for the session's environment and timeframe.
 * It returns early when the manager says insights cannot be fetched yet. It targets either the
 * single service named in the job data or all the session's services. Failures are logged rather
 * than rethrown, so the scheduler sees a completed run.
 */
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Services;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

/// <summary>
/// Reloads the code insights of the session's services, or of the one service named under the
/// "service" key of the job's data.
/// </summary>
[DisallowConcurrentExecution]
public class GetCodeInsightsJob : IJob
{
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly ICodeInsightsManager codeInsightsManager;

    public GetCodeInsightsJob(ILogger logger, ISessionContext session, ICodeInsightsManager codeInsightsManager)
    {
        this.logger = logger;
        this.session = session;
        this.codeInsightsManager = codeInsightsManager;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            if (!codeInsightsManager.CanGetCodeInsights)
            {
                return;
            }

            // MergedJobDataMap combines job and trigger data, so one trigger can target a single
            // service. A missing key or a non-string value falls back to every session service.
            var services = context.MergedJobDataMap.TryGetValue("service", out var service) && service is string name
                ? new List<string> { name }
                : session.Services;

            await codeInsightsManager.UpdateCacheAsync(session.Environment, session.Timeframe, services);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get code insights.");
        }
    }
}
