/*
 * Carries the path of a document that was opened in the editor.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class DocumentOpenedMessage
{
    public DocumentOpenedMessage(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
