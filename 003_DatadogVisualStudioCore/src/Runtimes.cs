/*
 * Holds lowercase runtime identifier strings; JVM and Java are kept as two distinct values.
 */
namespace Datadog.VisualStudio.Core;

public static class Runtimes
{
    public const string NET = "dotnet";
    public const string GO = "go";
    public const string JVM = "jvm";
    public const string Java = "java";
    public const string PHP = "php";
    public const string Python = "python";
    public const string Node = "node";
}
