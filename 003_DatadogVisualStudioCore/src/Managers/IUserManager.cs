using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Managers;

public interface IUserManager
{
    /// <summary>
    /// Signs in to the site and gives the account; throws OperationCanceledException when the user
    /// cancels.
    /// </summary>
    Task<Account> CreateOrUpdateAccountAsync(string url, string samlOrganizationId);

    bool TryDeleteAccount(Account account);
}
