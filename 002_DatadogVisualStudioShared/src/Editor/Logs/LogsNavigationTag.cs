/*
 * Adornment tag that carries a log message's text and its log level for log insight adornments.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Shared.Editor.Adornments;

namespace Datadog.VisualStudio.Shared.Editor.Logs
{
    internal class LogsNavigationTag : AdornmentTag, ILogInsightAdornmentTag
    {
        public string Message { get; set; }

        public string LogLevel { get; set; }
    }
}
