/*
 * Carries the timeframe that was newly selected, as a read-only property.
 */
using Datadog.VisualStudio.Core.Models;
namespace Datadog.VisualStudio.Core.Messages;

public class TimeframeChangedMessage
{
    public TimeframeChangedMessage(Timeframe timeframe)
    {
        Timeframe = timeframe;
    }

    public Timeframe Timeframe { get; }
}
