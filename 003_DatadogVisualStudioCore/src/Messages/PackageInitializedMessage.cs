/*
 * Message with no data that reports the package has finished initializing.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class PackageInitializedMessage
{
    public PackageInitializedMessage()
    {
    }
}
