/*
 * Message with no data that asks for static analysis to be disabled.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class DisableStaticAnalysisMessage
{
}
