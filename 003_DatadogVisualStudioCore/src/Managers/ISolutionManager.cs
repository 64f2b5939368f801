/*
 * Adds and removes a service by name, with a check that comes before adding.
 */
namespace Datadog.VisualStudio.Core.Managers;

public interface ISolutionManager
{
    void AddService(string service);
    bool CanAddService(string service);

    void RemoveService(string service);
}
