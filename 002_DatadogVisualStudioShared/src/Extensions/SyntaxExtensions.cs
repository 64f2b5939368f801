using System.Linq;
using Datadog.VisualStudio.Core.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Datadog.VisualStudio.Shared.Extensions;

/// <summary>
/// Extension methods for Roslyn Syntax types
/// </summary>
internal static class SyntaxExtensions
{
    /// <summary>
    /// Returns the name of the innermost type declaration enclosing node, or node itself if it is
    /// one. Returns null when node is not inside a type declaration.
    /// </summary>
    public static string? GetTypeDeclarationFullyQualifiedName(this SyntaxNode node)
    {
        var typeDeclaration = node.AncestorsAndSelf()
                                 .OfType<TypeDeclarationSyntax>()
                                 .FirstOrDefault();

        if (typeDeclaration == null)
        {
            return null;
        }

        return typeDeclaration.GetFullyQualifiedName();
    }

    /// <summary>
    /// Gets the fully qualified name of the class in C# (namespace and type name)
    /// </summary>
    /// <param name="typeDeclaration">The type declaration</param>
    /// <returns>the fully qualified name of the class in C# (namespace and type name)</returns>
    public static string GetFullyQualifiedName(this TypeDeclarationSyntax typeDeclaration)
    {
        var fullyQualifiedName = StringBuilderCache.Acquire(360);

        var parentTypeDeclaration = typeDeclaration;

        // Walks outward through directly nested types and puts each name in front, so Outer
        // containing Inner gives "Outer.Inner". Type parameters are not included, because
        // Identifier.Text has none.
        while (parentTypeDeclaration != null)
        {
            // if there's already something there, add a nested class separator
            if (fullyQualifiedName.Length > 0)
            {
                fullyQualifiedName.Insert(index: 0, value: '.');
            }

            // Insert the type/class
            fullyQualifiedName.Insert(index: 0, parentTypeDeclaration.Identifier.Text);

            parentTypeDeclaration = parentTypeDeclaration.Parent as TypeDeclarationSyntax;
        }

        // now we might have a namespace as well
        SyntaxNode? namespaceParent = typeDeclaration.Parent;

        // Stops at the nearest namespace, block or file-scoped. Only that namespace's Name is
        // used.
        while (namespaceParent != null)
        {
            if (namespaceParent is NamespaceDeclarationSyntax or FileScopedNamespaceDeclarationSyntax)
            {
                break;
            }

            namespaceParent = namespaceParent.Parent;
        }

        // Insert the namespace if there is one, or if not return just the type declaration name
        if (namespaceParent is BaseNamespaceDeclarationSyntax namespaceDeclarationSyntax)
        {
            // For example, namespace A.B with Outer.Inner gives "A.B.Outer.Inner". With no
            // namespace, the result is the type names only.
            fullyQualifiedName.Insert(index: 0, $"{namespaceDeclarationSyntax.Name}.");
        }

        // This returns the builder to the cache, so fullyQualifiedName must not be touched after
        // this call.
        return StringBuilderCache.GetStringAndRelease(fullyQualifiedName);
    }
}
