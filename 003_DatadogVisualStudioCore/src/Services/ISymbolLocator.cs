using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Finds methods in the open solution, by their full name or by assembly, class, method and
/// signature.
/// </summary>
public interface ISymbolLocator
{
    Task<SourceLocation> GetLocationAsync(string member);

    Task GoToSourceAsync(string member);

    Task<bool> CanGoToSourceAsync(string member);

    Task<SourceLocation> GetLocationAsync(string assemblyName, string className, string methodName, string methodSignature);

    Task<bool> CanGoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature);

    Task GoToSourceAsync(string assemblyName, string className, string methodName, string methodSignature);
}
