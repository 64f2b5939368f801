/*
 * Carries the path of a document that became the active editor.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class DocumentActivatedMessage
{
    public DocumentActivatedMessage(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
