/*
 * Reports a service that was removed; its name is not checked.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class ServiceRemovedMessage
{
    public ServiceRemovedMessage(string service)
    {
        Service = service;
    }

    public string Service { get; set; }
}
