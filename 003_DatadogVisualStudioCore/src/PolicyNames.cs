/*
 * Holds policy names; each constant's value is its own identifier via nameof, so renaming a
 * constant also changes the string it holds.
 */
namespace Datadog.VisualStudio.Core;

public static class PolicyNames
{
    public const string AsyncCachePolicy = nameof(AsyncCachePolicy);
    public const string CachePolicy = nameof(CachePolicy);
    public const string ClientPolicy = nameof(ClientPolicy);
    public const string TelemetryPolicy = nameof(TelemetryPolicy);
    public const string CodeInsightsAsyncCache = nameof(CodeInsightsAsyncCache);
}
