using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Shared.Editor.Adornments;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

/// <summary>
/// Tag used to identify log statements
/// </summary>
internal class LogsTag : AdornmentTag
{
}
