/*
 * Scheduled job that has Visual Studio build the extension's status bar, passing the view
 * factory's creation method, and logs any failure instead of rethrowing it;
 * DisallowConcurrentExecution keeps runs from overlapping.
 */
using System;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Datadog.VisualStudio.Core.Jobs;

[DisallowConcurrentExecution]
public class StatusBarJob : IJob
{
    private readonly ILogger logger;
    private readonly IViewFactory viewFactory;
    private readonly IVisualStudioService visualStudio;

    public StatusBarJob(
        ILogger logger,
        IViewFactory viewFactory,
        IVisualStudioService visualStudio)
    {
        this.logger = logger;
        this.viewFactory = viewFactory;
        this.visualStudio = visualStudio;
    }

    public async Task Execute(IJobExecutionContext context)
    {
        try
        {
            await visualStudio.CreateStatusBarAsync(viewFactory.Create<IStatusBarView>);
        }
        catch (Exception ex)
        {
            // The exception is logged and dropped, so Execute still completes normally when the
            // status bar cannot be created.
            logger.LogError(ex, "Failed to create status bar.");
        }
    }
}
