/*
 * Exception that can be thrown bare, with a descriptive message, or with a message that wraps the
 * inner exception behind the failure.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class UserSettingsNotFoundException : Exception
    {
        public UserSettingsNotFoundException()
        {
        }

        public UserSettingsNotFoundException(string message)
            : base(message)
        {
        }

        public UserSettingsNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
