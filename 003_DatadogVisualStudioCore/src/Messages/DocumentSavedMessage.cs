/*
 * Carries the path of a document that was saved in the editor.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class DocumentSavedMessage
{
    public DocumentSavedMessage(string file)
    {
        FilePath = file;
    }

    public string FilePath { get; }
}
