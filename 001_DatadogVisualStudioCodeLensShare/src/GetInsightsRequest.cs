/*
 * Request for GetCodeInsightsAsync: the base span fields plus a data point Guid.
 */
using System;

namespace Datadog.VisualStudio.CodeLens.Shared
{
    public class GetInsightsRequest : BaseInsightsRequest
    {
        public Guid DataPointId { get; set; }
    }
}
