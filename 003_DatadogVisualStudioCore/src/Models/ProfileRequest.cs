/*
 * Immutable parameters for fetching one profile: the profile type, service, environment, a profile
 * count cap and a from–to time range, all fixed by the constructor.
 */
namespace Datadog.VisualStudio.Core.Models;

public class ProfileRequest
{
    public ProfileRequest(string profileTypeId, string service, string environment, int maxProfiles, DateTime from, DateTime to)
    {
        ProfileTypeId = profileTypeId;
        Service = service;
        Environment = environment;
        MaxProfiles = maxProfiles;
        From = from;
        To = to;
    }

    public string ProfileTypeId { get; }

    public string Service { get; }

    public string Environment { get; }

    public int MaxProfiles { get; }

    public DateTime From { get; }

    public DateTime To { get; }
}
