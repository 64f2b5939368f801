/*
 * Holds string keys for the parts of a frame, from package, module or assembly down to method
 * signature, line and color, so callers share one spelling of each key.
 */
namespace Datadog.VisualStudio.Core;

public static class FrameElements
{
    public const string Package = "package";
    public const string Module = "module";
    public const string Namespace = "namespace";
    public const string Assembly = "assembly";
    public const string File = "file";
    public const string Class = "class";
    public const string ClassGenerics = "classGenerics";
    public const string Function = "function";
    public const string Method = "method";
    public const string MethodGenerics = "methodGenerics";
    public const string MethodSignature = "methodSignature";
    public const string Line = "line";
    public const string Color = "color";
}
