/*
 * Message with no data that asks for all code insights to be refreshed.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class RefreshCodeInsightsMessage
{
    public RefreshCodeInsightsMessage()
    {
    }
}
