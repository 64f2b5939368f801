/*
 * Mutable holder for the session, service, endpoint, identity and global-attribute values exposed
 * through ITelemetryContext, which are read when events are generated.
 */
using System;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Telemetry
{
    public class TelemetryContext : ITelemetryContext
    {
        public DateTime SessionStart { get; set; }
        public Version Version { get; set; }
        public bool IsSessionActive { get; set; }
        public string SessionId { get; set; }
        public string Environment { get; set; }
        public string Service { get; set; }
        public string ApiKey { get; set; }
        public string ApplicationId { get; set; }
        public string ApiAddress { get; set; }

        public UserContext User { get; set; }
        public DeviceContext Device { get; set; }
        public OperatingSystemContext OperatingSystem { get; set; }
        public IDictionary<string, object> GlobalAttributes { get; set; }
        public Action<ITelemetryContext> OnContextUpdateRequest { get; set; }

        /// <summary>
        /// Hands this context to the registered callback so it can refresh values in place, and
        /// does nothing when no callback is set.
        /// </summary>
        public void Update()
        {
            OnContextUpdateRequest?.Invoke(this);
        }
    }
}
