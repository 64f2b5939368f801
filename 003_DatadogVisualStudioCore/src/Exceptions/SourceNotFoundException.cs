/*
 * Exception that can be built empty, with a message, or with a message and the inner exception
 * that triggered it.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class SourceNotFoundException : Exception
    {
        public SourceNotFoundException()
        {
        }

        public SourceNotFoundException(string message)
            : base(message)
        {
        }

        public SourceNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
