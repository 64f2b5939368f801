/*
 * Exception that can only be created with a message, which goes straight to the base.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class ProjectNotFoundException : Exception
    {
        public ProjectNotFoundException(string message)
            : base(message)
        {
        }
    }
}
