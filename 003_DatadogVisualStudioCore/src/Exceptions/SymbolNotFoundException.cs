/*
 * Exception with the standard three constructors, forwarding an optional message and an optional
 * inner exception to the base class.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class SymbolNotFoundException : Exception
    {
        public SymbolNotFoundException()
        {
        }

        public SymbolNotFoundException(string message)
            : base(message)
        {
        }

        public SymbolNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
