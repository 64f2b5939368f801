using System;
using Timer = System.Timers.Timer;

namespace Datadog.VisualStudio.Shared.Logger;

/// <summary>
/// A thread-pool timer that calls back at every interval while enabled.
/// </summary>
internal sealed class LoggerTimer : ILoggerTimer
{
    private readonly Timer timer = new() { AutoReset = true };

    public bool IsEnabled
    {
        get => timer.Enabled;
        set => timer.Enabled = value;
    }

    public void Initialize(TimeSpan flushInterval, EventHandler callback)
    {
        timer.Interval = flushInterval.TotalMilliseconds;
        timer.Elapsed += (sender, e) => callback(sender, e);
    }
}
