namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// An organization the user signed in to.
/// </summary>
public class Account
{
    public string OrganizationId { get; set; }

    public string OrganizationName { get; set; }

    public bool Expired { get; set; }
}
