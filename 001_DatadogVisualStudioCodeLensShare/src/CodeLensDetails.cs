/*
 * Holds a data point Guid, set by the constructor and writable afterwards.
 */
using System;

namespace Datadog.VisualStudio.CodeLens.Shared
{
    public class CodeLensDetails
    {
        public Guid DataPointId { get; set; }

        public CodeLensDetails(Guid dataPointId)
        {
            DataPointId = dataPointId;
        }
    }
}
