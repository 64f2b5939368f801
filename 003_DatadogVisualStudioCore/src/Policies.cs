using System.Net.Http;
using Microsoft.Extensions.Caching.Memory;
using Polly;
using Polly.Caching.Memory;
using Polly.Registry;

namespace Datadog.VisualStudio.Core;

/// <summary>
/// Builds the registry of the policies the code looks up by the names in <see cref="PolicyNames"/>. The package
/// registers it as the <see cref="IReadOnlyPolicyRegistry{TKey}"/> its services share.
/// </summary>
public static class Policies
{
    public static PolicyRegistry CreateRegistry()
    {
        var cache = new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()));

        // Network failures and 5xx answers reach the policies as HttpRequestException (see DatadogClientBase).
        return new PolicyRegistry
        {
            // Environments, profile types and git lookups change seldom; a code insights search is kept while the
            // user moves between files.
            [PolicyNames.AsyncCachePolicy] = Policy.CacheAsync(cache, TimeSpan.FromMinutes(10)),
            [PolicyNames.CodeInsightsAsyncCache] = Policy.CacheAsync(cache, TimeSpan.FromMinutes(1)),
            [PolicyNames.ClientPolicy] = Policy.Handle<HttpRequestException>()
                                               .WaitAndRetryAsync(2, attempt => TimeSpan.FromMilliseconds(500 * attempt)),
        };
    }
}
