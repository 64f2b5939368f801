/*
 * Message with no data that reports code insights are being loaded.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class LoadingCodeInsightsMessage
{
    public LoadingCodeInsightsMessage()
    {
    }
}
