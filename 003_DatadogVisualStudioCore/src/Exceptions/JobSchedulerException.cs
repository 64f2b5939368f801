using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    /// <summary>
    /// Represents errors that occur during job scheduling.
    /// </summary>
    public class JobSchedulerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JobSchedulerException"/> class.
        /// </summary>
        public JobSchedulerException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JobSchedulerException"/> class
        /// with a specified error message.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        public JobSchedulerException(string message)
            : base(message)
        {
        }
    }
}
