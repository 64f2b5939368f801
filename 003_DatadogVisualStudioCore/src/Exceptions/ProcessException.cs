/*
 * Exception type with the usual trio of constructors: parameterless, message, and message with a
 * wrapped inner exception.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class ProcessException : Exception
    {
        public ProcessException()
        {
        }

        public ProcessException(string message)
            : base(message)
        {
        }

        public ProcessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
