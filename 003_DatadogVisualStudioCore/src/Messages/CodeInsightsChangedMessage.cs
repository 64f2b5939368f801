/*
 * Code insights change notice, either general or for one file path checked with Ensure.NotEmpty.
 */
using Datadog.VisualStudio.Core.Util;

namespace Datadog.VisualStudio.Core.Messages;

public class CodeInsightsChangedMessage
{
    /// <summary>
    /// Leaves FilePath null, for a change not tied to one file.
    /// </summary>
    public CodeInsightsChangedMessage()
    {
    }

    public CodeInsightsChangedMessage(string filePath)
    {
        Ensure.NotEmpty(filePath, ".ctor");

        FilePath = filePath;
    }

    public string FilePath { get; }
}
