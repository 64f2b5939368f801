/*
 * Formats a per-process name: Get(42) returns vsddog\42, as the verbatim string keeps a literal
 * backslash.
 */
namespace Datadog.VisualStudio.CodeLens.Shared
{
    public static class PipeName
    {
        public static string Get(int pid) => $@"vsddog\{pid}";
    }
}
