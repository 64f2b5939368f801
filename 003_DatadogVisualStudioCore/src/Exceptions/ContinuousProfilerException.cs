using System;

namespace Datadog.VisualStudio.Core.Exceptions;

/// <summary>
/// Thrown when interactions with the Continuous Profiler fail.
/// </summary>
public class ContinuousProfilerException : Exception
{
    /// <summary>
    /// Has no constructor that takes an inner exception, so a caught cause cannot be wrapped.
    /// </summary>
    public ContinuousProfilerException()
    {
    }

    public ContinuousProfilerException(string message)
        : base(message)
    {
    }
}
