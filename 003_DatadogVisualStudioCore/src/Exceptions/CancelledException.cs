/*
 * Exception that carries an optional message and has no constructor taking an inner exception.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class CancelledException : Exception
    {
        public CancelledException()
        {
        }

        public CancelledException(string message)
            : base(message)
        {
        }
    }
}
