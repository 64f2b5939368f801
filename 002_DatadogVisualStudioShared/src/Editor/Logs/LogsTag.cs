using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Shared.Editor.Adornments;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

/// <summary>
/// Tag used to identify log statements
/// </summary>
internal class LogsTag : AdornmentTag
{
    /// <summary>
    /// The log statement the tagger found under the tag.
    /// </summary>
    public LogLineInfo Info { get; set; }
}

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
