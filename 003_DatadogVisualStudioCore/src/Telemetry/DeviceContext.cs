/*
 * Device fields for telemetry with fixed Windows desktop defaults. Architecture is x64 on a 64-bit
 * OS and x86 otherwise, read at construction.
 */
using System;

namespace Datadog.VisualStudio.Core.Telemetry
{
    public class DeviceContext 
    {
        public string Name { get; set; } = "Windows";
        public string Brand { get; set; } = "Windows";
        public string Model { get; set; } = "Windows";
        public string Type { get; set; } = "desktop";
        public string Architecture { get; set; } = Environment.Is64BitOperatingSystem ? "x64" : "x86";
    }
}
