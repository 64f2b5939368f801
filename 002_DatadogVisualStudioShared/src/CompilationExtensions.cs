using System.Linq;
using Microsoft.CodeAnalysis;

namespace Datadog.VisualStudio.Shared;

internal static class CompilationExtensions
{
    /// <summary>
    /// Finds the symbol a stack-frame style member name stands for, such as
    /// "Ns.Type.Method(String name, Int32 count)", "Ns.Type..ctor()" or "Ns.Type.Method". The type
    /// is looked up by its metadata name and the method by name, preferring an overload with as
    /// many parameters as the name lists. Returns null when the compilation has no such member.
    /// </summary>
    public static ISymbol Resolve(this Compilation compilation, string memberName)
    {
        if (string.IsNullOrEmpty(memberName))
        {
            return null;
        }

        var parametersStart = memberName.IndexOf('(');
        var qualifiedName = parametersStart < 0 ? memberName : memberName.Substring(0, parametersStart);
        var separator = qualifiedName.EndsWith("..ctor") ? qualifiedName.Length - 6 : qualifiedName.LastIndexOf('.');
        if (separator <= 0)
        {
            return null;
        }

        var type = compilation.GetTypeByMetadataName(qualifiedName.Substring(0, separator));
        // A generic method appears as "Method[T]" in stack traces.
        var name = qualifiedName.Substring(separator + 1).Split('[')[0];
        var members = type?.GetMembers(name);
        if (members is not { Length: > 0 })
        {
            return null;
        }

        if (parametersStart < 0)
        {
            return members.Value[0];
        }

        var parameters = memberName.Substring(parametersStart + 1).TrimEnd(')');
        var parameterCount = parameters.Trim().Length == 0 ? 0 : parameters.Split(',').Length;
        return members.Value.FirstOrDefault(member => member is IMethodSymbol method && method.Parameters.Length == parameterCount) ?? members.Value[0];
    }
}
