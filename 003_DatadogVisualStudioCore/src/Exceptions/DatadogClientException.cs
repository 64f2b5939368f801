/*
 * Exception with the three standard constructors: no arguments, a message, or a message plus the
 * inner exception that caused it.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class DatadogClientException : Exception
    {
        public DatadogClientException()
        {
        }

        public DatadogClientException(string message)
            : base(message)
        {
        }

        public DatadogClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
