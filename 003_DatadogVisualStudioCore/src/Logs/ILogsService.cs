/*
 * Collects log line info and, through a bool plus an out value, finds similar cluster templates
 * for a line; the service is disposable.
 */
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Logs;

public interface ILogsService : IDisposable
{
    bool IsEnabled { get; }
    void CollectLogLineInfo(LogLineInfo logLineInfo);
    bool FindCorrespondingClusterTemplates(LogLineInfo logLineInfo, out SimilarClusters similarClusters);
}
