using System;

namespace Datadog.VisualStudio.Core.Exceptions;

/// <summary>
/// Thrown when the CommandLine is responsible for an exception.
/// </summary>
/// <remarks>
/// Note that the CommandLine should never throw exceptions, but we need some sort of details about
/// why the Sdk Profiler failed to install.
/// </remarks>
public class CommandLineException : Exception
{
    /// <summary>
    /// Carries details of a failed Sdk Profiler install, since the CommandLine itself is not
    /// expected to throw.
    /// </summary>
    public CommandLineException()
    {
    }

    public CommandLineException(string message)
        : base(message)
    {
    }

    public CommandLineException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
