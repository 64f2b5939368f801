/*
 * A telemetry event with settable counters and timestamps, whose elapsed time comes from its two
 * timestamps.
 */
using System;

namespace Datadog.VisualStudio.Core.Telemetry;

#nullable disable

public sealed class TelemetryView : TelemetryEvent
{
    public bool IsActive { get; set; }

    public int DocumentVersion { get; set; }

    public int ActionCount { get; set; }

    public int ErrorCount { get; set; }

    public int ResourceCount { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// Recomputed on every read, so setting LastUpdate changes it at once; start 10:00 and update
    /// 10:05 gives five minutes.
    /// </summary>
    public TimeSpan TimeSpent => LastUpdate - StartTime;
}
