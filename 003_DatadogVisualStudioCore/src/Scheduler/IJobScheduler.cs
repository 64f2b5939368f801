using Quartz;

namespace Datadog.VisualStudio.Core.Scheduler;

/// <summary>
/// Runs the extension's background jobs.
/// </summary>
public interface IJobScheduler
{
    bool IsInitialized { get; }

    Task StartAsync();

    Task RunOnceAsync<T>() where T : IJob;

    Task RunOnceAsync<T>(int delayInSeconds) where T : IJob;

    Task ScheduleAsync<T>(int delayInSeconds, int intervalInSeconds) where T : IJob;

    /// <summary>
    /// Runs the job now, handing it the data (may be null).
    /// </summary>
    Task TriggerJobAsync<T>(IDictionary<string, object> data = null) where T : IJob;
}
