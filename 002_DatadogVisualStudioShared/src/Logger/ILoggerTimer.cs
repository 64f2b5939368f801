using System;

namespace Datadog.VisualStudio.Shared.Logger;

/// <summary>
/// Manages a timer that triggers <see cref="ILoggerOutput.WriteAsync" /> at specified intervals.
/// </summary>
internal interface ILoggerTimer
{
    bool IsEnabled { get; set; }

    /// <summary>
    /// This sets the flush interval and the handler to call. IsEnabled switches the timer on or
    /// off.
    /// </summary>
    void Initialize(TimeSpan flushInterval, EventHandler callback);
}
