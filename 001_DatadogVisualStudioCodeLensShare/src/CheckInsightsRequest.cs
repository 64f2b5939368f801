/*
 * Request passed to HasCodeInsightsAsync; it adds nothing to the base fields.
 */
namespace Datadog.VisualStudio.CodeLens.Shared
{
    public class CheckInsightsRequest : BaseInsightsRequest
    {
    }
}
