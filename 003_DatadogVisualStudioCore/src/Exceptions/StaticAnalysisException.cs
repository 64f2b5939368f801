/*
 * Exception exposing three constructors that forward to the base: none, a message, or a message
 * with its underlying cause.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class StaticAnalysisException : Exception
    {
        public StaticAnalysisException()
        {
        }

        public StaticAnalysisException(string message)
            : base(message)
        {
        }

        public StaticAnalysisException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
