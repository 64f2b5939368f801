/*
 * Holds static lookup tables of logging framework names, logging method names and level names,
 * with each method and level name mapped to a shorter lowercase level string.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Logs.Impl;

public static class LogsSupport
{
    /// <summary>
    /// Lookups use the default string comparer, so they are case-sensitive.
    /// </summary>
    public static readonly HashSet<string> SupportedFrameworks = new()
    {
        "Microsoft.Extensions.Logging.Abstractions",
        "Serilog",
        "NLog",
        "log4net",
        "log4net.Core",
    };

    /// <summary>
    /// Log and Write map to an empty string rather than a level; adding any key twice throws when
    /// the class is first initialized.
    /// </summary>
    public static readonly Dictionary<string, string> SupportedMethods = new()
    {
        { "Log", "" },
        { "Write", "" },
        { "LogCritical", "critical" },
        { "LogDebug", "debug" },
        { "LogError", "error" },
        { "LogInformation", "info" },
        { "LogTrace", "debug" },
        { "LogWarning", "warn" },
        { "Fatal", "critical" },
        { "Debug", "debug" },
        { "Error", "error" },
        { "Verbose", "debug" },
        { "Warning", "warn" },
        { "Information", "info" },
        { "Info", "info" },
        { "Warn", "warn" },
    };

    /// <summary>
    /// Several names collapse to one value, for example Trace and Verbose both give debug, and
    /// Fatal and Severe both give critical.
    /// </summary>
    public static readonly Dictionary<string, string> SupportedLogLevels = new()
    {
        { "None", "" },
        { "Debug", "debug" },
        { "Trace", "debug" },
        { "Error", "error" },
        { "Warning", "warn" },
        { "Information", "info" },
        { "Critical", "critical" },
        { "Verbose", "debug" },
        { "Fatal", "critical" },
        { "Info", "info" },
        { "Warn", "warn" },
        { "Alert", "alert" },
        { "Notice", "notice" },
        { "Severe", "critical" },
        { "Emergency", "emergency" },
    };
}
