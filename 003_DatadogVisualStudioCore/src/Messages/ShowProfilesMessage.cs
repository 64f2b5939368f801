/*
 * Asks for profiles to be shown, with no filter, for one service, or for a service, frame key,
 * profile type and environment. The full constructor chains to the service-only one. Every
 * property stays settable after construction.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class ShowProfilesMessage
{
    public ShowProfilesMessage()
    {
    }

    public ShowProfilesMessage(string serviceName)
    {
        ServiceName = serviceName;
    }

    public ShowProfilesMessage(string serviceName, string frameKey, string profileTypeId, string environment)
        : this(serviceName)
    {
        FrameKey = frameKey;
        Environment = environment;
        ProfileTypeId = profileTypeId;
    }

    public string FrameKey { get; set; }

    public string Environment { get; set; }

    public string ServiceName { get; set; }

    public string ProfileTypeId { get; set; }
}
