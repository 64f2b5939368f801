/*
 * Message with no data that asks for code analysis to be refreshed.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class RefreshCodeAnalysisMessage
{
}
