namespace Datadog.VisualStudio.Core.Messages;

/// <summary>
/// Reports whether a solution is open; IsSolutionClosed is always the opposite of IsSolutionOpen.
/// </summary>
public class SolutionChangedMessage
{
    public SolutionChangedMessage(bool isOpen)
    {
        IsSolutionOpen = isOpen;
    }

    public bool IsSolutionOpen { get; }

    public bool IsSolutionClosed => !IsSolutionOpen;
}
