/*
 * Message with no data, sent to redraw the code insights view.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class RefreshCodeInsightsViewMessage
{
    public RefreshCodeInsightsViewMessage()
    {
    }
}
