/*
 * Holds a request id, a status string and a result, and tests the status for completion.
 */
using System.Diagnostics.CodeAnalysis;

namespace Datadog.VisualStudio.Core.Models.Logs;

[SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Cluster DTO must match JSON data")]
public record LogClustersResponse
{
    public string RequestId { get; set; }

    public string Status { get; set; }

    public LogClustersResult Result { get; set; }

    public bool IsCompleted()
    {
        // This is a case-sensitive ordinal compare, so a null Status or any other text, such as
        // "Done", gives false.
        return Status == "done";
    }
}
