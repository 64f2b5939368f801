using System.Web;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Managers.Impl;

/// <summary>
/// Signs in through the authentication view: the site redirects to the callback address with the
/// code and the organization (dd_oid, dd_org_name); the code is exchanged for tokens, which are
/// stored under the organization id. A SignInRequestMessage signs in to the site in the settings
/// and makes the account the current one. When the package has started, the current account's
/// access token, which may have expired since the last run, is refreshed.
/// </summary>
public class UserManager : IUserManager, IRecipient<SignInRequestMessage>, IRecipient<PackageInitializedMessage>
{
    private readonly ILogger logger;
    private readonly IUserSettings userSettings;
    private readonly IViewFactory viewFactory;
    private readonly IDatadogClientFactory clientFactory;
    private readonly ICredentialStore credentialStore;
    private readonly IDialogService dialogService;

    public UserManager(ILogger logger, IUserSettings userSettings, IViewFactory viewFactory, IDatadogClientFactory clientFactory, ICredentialStore credentialStore, IDialogService dialogService)
    {
        this.logger = logger;
        this.userSettings = userSettings;
        this.viewFactory = viewFactory;
        this.clientFactory = clientFactory;
        this.credentialStore = credentialStore;
        this.dialogService = dialogService;
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    public async Task<Account> CreateOrUpdateAccountAsync(string url, string samlOrganizationId)
    {
        using var client = clientFactory.CreateAuthenticationClient(url);
        var view = viewFactory.Create<IAuthenticationView>();
        view.Address = string.IsNullOrEmpty(samlOrganizationId)
            ? client.GetAuthorizationAddress(url, null)
            : client.GetSamlAuthorizationAddress(url, samlOrganizationId);
        view.RequestClose = () => view.Address?.StartsWith(Consts.Callback, StringComparison.OrdinalIgnoreCase) == true;
        view.ShowModal();

        if (!view.RequestClose())
        {
            throw new OperationCanceledException("The sign-in window was closed.");
        }

        var redirect = HttpUtility.ParseQueryString(new Uri(view.Address).Query);
        var code = redirect["code"] ?? throw new InvalidOperationException($"Sign-in failed: {redirect["error"]}");
        var token = await client.GetAccessTokenAsync(url, code) ?? throw new InvalidOperationException("Sign-in failed: no token.");
        var user = await client.GetUserAsync(token.Token) ?? throw new InvalidOperationException("Sign-in failed: the user could not be read.");
        logger.LogInformation("Signed in as '{User}'.", user.Id);

        var account = new Account { OrganizationId = redirect["dd_oid"], OrganizationName = redirect["dd_org_name"] };
        credentialStore.SaveAccessToken(account.OrganizationId, token.Token);
        credentialStore.SaveRefreshToken(account.OrganizationId, token.RefreshToken);
        return account;
    }

    /// <summary>
    /// Revokes the account's tokens at the site in the settings, then deletes them; a failed
    /// revocation is logged and the tokens are deleted still.
    /// </summary>
    public bool TryDeleteAccount(Account account)
    {
        try
        {
            Task.Run(() => RevokeAsync(account.OrganizationId)).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to revoke the tokens of '{Organization}'.", account.OrganizationName);
        }

        return credentialStore.DeleteAccessToken(account.OrganizationId) & credentialStore.DeleteRefreshToken(account.OrganizationId);
    }

    public async void Receive(SignInRequestMessage message)
    {
        try
        {
            var account = await CreateOrUpdateAccountAsync(userSettings.DefaultURL, userSettings.SamlOrganizationId);
            userSettings.Accounts ??= [];
            userSettings.Accounts.RemoveAll(stored => stored.OrganizationId == account.OrganizationId);
            userSettings.Accounts.Add(account);
            userSettings.AccountId = account.OrganizationId;
            await userSettings.SaveAsync();
        }
        catch (OperationCanceledException)
        {
            logger.LogTrace("Sign-in canceled.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to sign in.");
            dialogService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// A refused refresh token marks the account expired (see IDatadogClientFactory.RefreshAccessTokenAsync).
    /// </summary>
    public async void Receive(PackageInitializedMessage message) =>
        await clientFactory.RefreshAccessTokenAsync(userSettings.Accounts?.Find(stored => stored.OrganizationId == userSettings.AccountId));

    private async Task RevokeAsync(string key)
    {
        using var client = clientFactory.CreateAuthenticationClient(userSettings.DefaultURL);
        if (credentialStore.GetAccessToken(key, out var accessToken))
        {
            await client.RevokeAccessTokenAsync(accessToken.Password);
        }

        if (credentialStore.GetRefreshToken(key, out var refreshToken))
        {
            await client.RevokeRefreshTokenAsync(refreshToken.Password);
        }
    }
}
