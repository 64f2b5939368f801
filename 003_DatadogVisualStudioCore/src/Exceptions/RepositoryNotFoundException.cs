/*
 * Exception with only a parameterless constructor, so it always carries the default message.
 */
using System;

namespace Datadog.VisualStudio.Core.Exceptions
{
    public class RepositoryNotFoundException : Exception
    {
        public RepositoryNotFoundException()
        {
        }
    }
}
