using System;
using System.Text.Json.Serialization;

namespace Datadog.VisualStudio.Core.Telemetry
{
    /// <summary>
    /// OS block of an event, serialized as "os".
    /// </summary>
    public class OperatingSystemContext 
    {
        public string Name { get; set; } = "Windows";
        /// <summary>
        /// Defaults to the full Environment.OSVersion.Version; MajorVersion to its major number alone.
        /// </summary>
        public Version Version { get; set;} = Environment.OSVersion.Version;

        [JsonPropertyName("major_version")]
        public string MajorVersion { get; set; } = Environment.OSVersion.Version.Major.ToString();
    }
}
