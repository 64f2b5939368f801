/*
 * Exception whose only constructor takes a message and forwards it unchanged.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class RepositoryException : Exception
    {
        public RepositoryException(string message)
            : base(message)
        {
        }
    }
}
