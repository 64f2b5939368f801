/*
 * Holds an environment, version and service as three settable strings that the constructor fills
 * together.
 */
namespace Datadog.VisualStudio.Core.Models;

public class InsightsRequestService
{
    /// <summary>
    /// Arguments come in environment, version, service order, which is not the order the properties
    /// are declared in.
    /// </summary>
    public InsightsRequestService(string environment, string version, string service)
    {
        Service = service;
        Version = version;
        Environment = environment;
    }

    public string Service { get; set; }

    public string Version { get; set; }

    public string Environment { get; set; }
}
