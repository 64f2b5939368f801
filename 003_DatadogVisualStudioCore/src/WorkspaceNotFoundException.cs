/*
 * Parameterless exception type that adds no message or data of its own.
 */
using System;

namespace Datadog.VisualStudio.Core
{
    public class WorkspaceNotFoundException : Exception
    {
        public WorkspaceNotFoundException()
        {
        }
    }
}
