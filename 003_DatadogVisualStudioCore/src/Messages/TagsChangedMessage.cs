/*
 * Reports changed tags, for one file name or, when FileName is null, in general.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class TagsChangedMessage
{
    public TagsChangedMessage()
    {
    }

    public TagsChangedMessage(string fileName)
    {
        FileName = fileName;
    }

    public string FileName { get; }
}
