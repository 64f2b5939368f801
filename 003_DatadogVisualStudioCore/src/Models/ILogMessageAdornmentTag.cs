/*
 * An adornment tag that carries the info for one log line.
 */
using Datadog.VisualStudio.Core.Models.Logs;

namespace Datadog.VisualStudio.Core.Models;

public interface ILogMessageAdornmentTag : IAdornmentTag
{
    LogLineInfo LogLine { get; }
}
