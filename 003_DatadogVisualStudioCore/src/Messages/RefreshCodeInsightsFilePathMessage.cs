/*
 * Carries one file path whose code insights should be refreshed again.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class RefreshCodeInsightsFilePathMessage
{
    public RefreshCodeInsightsFilePathMessage(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
