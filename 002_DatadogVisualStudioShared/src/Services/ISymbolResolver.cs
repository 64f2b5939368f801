using System.Threading.Tasks;
using Microsoft.CodeAnalysis;

namespace Datadog.VisualStudio.Shared.Services;

/// <summary>
/// Finds the symbol of a member named as in a stack trace, such as "Ns.Type.Method(Int32 count)",
/// in the open solution; null when no project declares it.
/// </summary>
public interface ISymbolResolver
{
    Task<ISymbol> ResolveAsync(string memberName);
}
