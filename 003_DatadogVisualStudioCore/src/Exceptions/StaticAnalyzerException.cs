/*
 * Exception type with parameterless, message, and message-plus-inner-exception constructors, each
 * forwarding its arguments to the base.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class StaticAnalyzerException : Exception
    {
        public StaticAnalyzerException()
        {
        }

        public StaticAnalyzerException(string message)
            : base(message)
        {
        }

        public StaticAnalyzerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
