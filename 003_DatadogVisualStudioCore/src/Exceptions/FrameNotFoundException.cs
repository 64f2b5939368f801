/*
 * Exception offering an empty constructor, a message-only constructor, and a constructor that also
 * wraps the underlying inner exception.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class FrameNotFoundException : Exception
    {
        public FrameNotFoundException()
        {
        }

        public FrameNotFoundException(string message)
            : base(message)
        {
        }

        public FrameNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
