/*
 * Holds fixed settings shared across the extension: OAuth sign-in values, telemetry identifiers,
 * the local static analyzer's port, timeouts and address template, and lookup tables for grouping
 * code insights, picking a timeframe and labelling insight kinds.
 */
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core
{
    public static class Consts
    {
        /// <summary>
        /// One space-separated string of OAuth scopes, so every scope is requested in a single
        /// sign-in.
        /// </summary>
        public const string Scope = "standard continuous_profiler_read first_party_access apm_service_catalog_read apm_read ci_visibility_read watchdog_insights_read logs_read_data appsec_vm_read appsec_vm_library_read code_analysis_read";
        public const string DefaultURL = "https://app.datadoghq.com";
        public const string ClientId = "<oauth-client-id>";
        public const string Callback = "https://app.datadoghq.com/oauth/callback";

        public const string TelemetryViewName = "Background";
        public const string TelemetryEditorViewName = "Editor";
        public const string TelemetryEnvironment = "prod";
        public const string TelemetryService = "datadog-for-visual-studio";
        public const string TelemetryIntake = "https://rum.browser-intake-datadoghq.com";
        public const string TelemetryKey = "<telemetry-client-token>";
        public const string TelemetryAppId = "<telemetry-application-id>";

        public const int StaticAnalyzerDefaultPort = 49158;
        /// <summary>
        /// Both timeouts are in milliseconds: 3000 is three seconds per request and 10000 is ten
        /// seconds for shutdown.
        /// </summary>
        public const int StaticAnalyzerRequestTimeoutMs = 3000;
        public const int StaticAnalyzerShutdownTimeoutMs = 10000;
        /// <summary>
        /// The {0} takes a port number, so the default port 49158 gives a loopback address on port
        /// 49158.
        /// </summary>
        public const string StaticAnalyzerAddress = "http://127.0.0.1:{0}";
        public const string StaticAnalyzerRepository = "https://www.github.com/DataDog/datadog-static-analyzer/releases/latest/download/versions.json";

        /// <summary>
        /// Each default is a key of a table below, "Kind" in GroupByOptions and "Past 4 Hours" in
        /// Timeframes, so renaming a key on one side breaks the match.
        /// </summary>
        public const string DefaultCodeInsightsGroupBy = "Kind";
        public const string DefaultTimeframe = "Past 4 Hours";

        /// <summary>
        /// Maps a display label to a property path string; the File and Service paths index
        /// Targets[0], so they name only the first target of an insight.
        /// </summary>
        public static readonly Dictionary<string, string> GroupByOptions = new()
        {
            { "Kind", "Attributes.Kind" },
            { "Priority", "Attributes.Priority" },
            { "File", "Attributes.Targets[0].FilePath" },
            { "Service", "Attributes.Targets[0].Service" }
        };

        /// <summary>
        /// Values are minutes: "Past 4 Hours" is 4 × 60 = 240, and a month counts as 30 days, 30 ×
        /// 1440 = 43200.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, int> Timeframes = new Dictionary<string, int>
        {
            { "Past 15 Minutes", 15 },
            { "Past 30 Minutes", 30 },
            { "Past 1 Hour", 60 },
            { "Past 4 Hours", 240 },
            { "Past 1 Day", 1440 },
            { "Past 2 Days", 2880 },
            { "Past 1 Week", 10080 },
            { "Past 2 Weeks", 20160 },
            { "Past 1 Month", 43200 }
        };

        /// <summary>
        /// Each kind key maps to a two-item array with the singular label first and the plural
        /// second, e.g. "flaky_test" to "flaky test" and "flaky tests".
        /// </summary>
        public static readonly Dictionary<string, string[]> Kinds = new()
        {
            { "error_tracking", new string[] { "runtime error", "runtime errors" } },
            { "flaky_test", new string[] { "flaky test", "flaky tests" } },
            { "vulnerability", new string[] { "vulnerability", "vulnerabilities" } },
            { "code_vulnerability", new string[] { "code vulnerability", "code vulnerabilities" } },
            { "library_vulnerability", new string[] { "library vulnerability", "library vulnerabilities" } }
        };
    }
}
