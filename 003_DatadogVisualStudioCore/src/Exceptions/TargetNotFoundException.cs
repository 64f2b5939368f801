/*
 * Exception with a parameterless and a message constructor, but no way to attach an inner
 * exception.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class TargetNotFoundException : Exception
    {
        public TargetNotFoundException()
        {
        }

        public TargetNotFoundException(string message)
            : base(message)
        {
        }
    }
}
