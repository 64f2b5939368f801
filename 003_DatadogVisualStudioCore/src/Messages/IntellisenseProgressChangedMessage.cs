/*
 * Reports whether IntelliSense work has started or ended, through one flag.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class IntellisenseProgressChangedMessage
{
    public IntellisenseProgressChangedMessage(bool inProgress)
    {
        IsInProgress = inProgress;
    }

    public bool IsInProgress { get; }
}
