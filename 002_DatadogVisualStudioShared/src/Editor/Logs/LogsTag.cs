using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Utils.Editor;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

/// <summary>
/// Tag carrying log-pattern clusters for a line adornment.
/// </summary>
internal class LogPatternsTag : LogsTag, ILogLineAdornmentTag
{
    public LogPatternsTag(SimilarClusters similarClusters)
    {
        SimilarClusters = similarClusters;
    }

    public SimilarClusters SimilarClusters { get; }
}

/// <summary>
/// Tag carrying one log line for a message adornment.
/// </summary>
internal class LogMessageTag : LogsTag, ILogMessageAdornmentTag
{
    public LogMessageTag(LogLineInfo logLine)
    {
        LogLine = logLine;
    }

    public LogLineInfo LogLine { get; }
}
