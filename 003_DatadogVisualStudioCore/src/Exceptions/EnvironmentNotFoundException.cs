/*
 * Exception that stores an environment name in a settable property; the constructor passes nothing
 * to the base, so the message stays at its default.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class EnvironmentNotFoundException : Exception
    {
        public EnvironmentNotFoundException(string environment)
        {
            Environment = environment;
        }

        public string Environment { get; set; }
    }
}
