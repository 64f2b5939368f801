/*
 * Models a JSON document of static analyzer releases and picks one whose version falls within a
 * requested range. Versions maps version strings to nested server, windows and x86_64 download
 * info. TryGetLatestSupportedVersion returns the first key that parses as a Version and lies in
 * [min, max), together with its Windows download Uri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl
{
    public class StaticAnalyzerVersionCollection
    {
        [JsonPropertyName("0")]
        public Dictionary<string, StaticAnalyzerVersionInfo> Versions { get; set; }

        public bool TryGetLatestSupportedVersion(out StaticAnalyzerVersion latestVersion, Version minVersionInclusive, Version maxVersionExclusive)
        {
            // Keys that fail Version.TryParse are skipped rather than throwing, and a null
            // Versions yields null and a false result. The first matching key in enumeration order
            // is taken, and no sorting happens.
            var firstSupportedVersion = Versions?.Keys.FirstOrDefault(value => Version.TryParse(value, out var version) && IsSupported(version, minVersionInclusive, maxVersionExclusive));

            if (!string.IsNullOrEmpty(firstSupportedVersion) && Version.TryParse(firstSupportedVersion, out var versionFound))
            {
                latestVersion = new()
                {
                    Version = versionFound,
                    Uri = Versions[firstSupportedVersion].Server.Windows.Uri
                };

                return true;
            }

            latestVersion = null;
            return false;
        }

        private static bool IsSupported(Version version, Version minVersionInclusive, Version maxVersionExclusive)
        {
            // The range is half-open: with min 1.0 and max 2.0, both 1.0 and 1.9.3 pass, while 2.0
            // fails.
            return version.CompareTo(minVersionInclusive) >= 0 && version.CompareTo(maxVersionExclusive) < 0;
        }
    }

    public class StaticAnalyzerVersion
    {
        public Version Version { get; set; }
        public Uri Uri { get; set; }
    }

    public class StaticAnalyzerVersionInfo
    {
        [JsonPropertyName("server")]
        public ServerVersionInfo Server { get; set; }
    }

    public class ServerVersionInfo
    {
        [JsonPropertyName("windows")]
        public WindowsVersionInfo Windows { get; set; }
    }

    public class WindowsVersionInfo
    {
        [JsonPropertyName("x86_64")]
        public Uri Uri { get; set; }
    }
}
