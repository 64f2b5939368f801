/*
 * Settable parameters for fetching profiles across several services at once, with a result limit
 * and time range.
 */
namespace Datadog.VisualStudio.Core.Models;

public class ProfilesRequest
{
    public IReadOnlyCollection<string> Services { get; set; }

    public string ProfileTypeId { get; set; }

    public string Environment { get; set; }

    public int Limit { get; set; }

    public DateTime From { get; set; }

    public DateTime To { get; set; }
}
