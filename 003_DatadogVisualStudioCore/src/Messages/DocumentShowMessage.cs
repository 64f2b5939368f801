/*
 * Carries the path of a document that should be shown to the user.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class DocumentShowMessage
{
    public DocumentShowMessage(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }
}
