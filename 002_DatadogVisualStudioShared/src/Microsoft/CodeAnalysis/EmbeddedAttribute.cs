using System;

namespace Microsoft.CodeAnalysis;
/// <summary>
/// This attribute is used to mark symbols that will be included strictly
/// as source (e.g. embedded source, or code included via internals visable to)
/// This is used in stable-mode compilations (where the compiler is locked) to ensure
/// the compiler token doesn't appear in the main Roslyn binary and other embedding dlls
/// </summary>
[AttributeUsage(
    AttributeTargets.Class
        | AttributeTargets.Struct
        | AttributeTargets.Enum
        | AttributeTargets.Constructor
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Field
        | AttributeTargets.Event
        | AttributeTargets.Interface
        | AttributeTargets.Delegate)]
internal sealed class EmbeddedAttribute : Attribute
{
}
