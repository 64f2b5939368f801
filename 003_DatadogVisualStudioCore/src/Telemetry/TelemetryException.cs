/*
 * Telemetry-specific exception type with the usual empty, message and message-plus-inner-exception
 * constructors.
 */
using System;

namespace Datadog.VisualStudio.Core.Telemetry
{
    public class TelemetryException : Exception
    {
        public TelemetryException()
        {
        }

        public TelemetryException(string message)
            : base(message)
        {
        }

        public TelemetryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
