/*
 * Response carrying an optional count; the static Empty instance starts with InsightsCount null.
 */
namespace Datadog.VisualStudio.CodeLens.Shared
{
    public class GetInsightsResponse
    {
        public static GetInsightsResponse Empty = new GetInsightsResponse();
        public int? InsightsCount { get; set; }
    }
}
