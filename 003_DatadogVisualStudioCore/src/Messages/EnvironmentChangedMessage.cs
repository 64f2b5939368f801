/*
 * Carries the host environment that was newly selected, as a read-only property.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Messages;

public class EnvironmentChangedMessage
{
    public EnvironmentChangedMessage(HostEnvironment environment)
    {
        Environment = environment;
    }

    public HostEnvironment Environment { get; }
}
