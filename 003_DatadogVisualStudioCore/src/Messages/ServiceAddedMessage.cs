/*
 * Reports a service that was added; its name is checked with Ensure.NotEmpty when constructed.
 */
using Datadog.VisualStudio.Core.Util;

namespace Datadog.VisualStudio.Core.Messages;

public class ServiceAddedMessage
{
    public ServiceAddedMessage(string service)
    {
        Ensure.NotEmpty(service, ".ctor");

        Service = service;
    }

    public string Service { get; set; }
}
