/*
 * Builds the sign-in prompt info bar and reacts to its two links. CreateAsync picks the text from
 * the session's account state. It throws when an account exists and hasn't expired, and
 * BaseActionBar.ShowAsync catches and logs that exception, so no bar appears. Each hyperlink
 * carries a SignInAction as its action context. HandleActionItem switches on that value to either
 * send a SignInRequestMessage or persist the suppress setting and close the bar.
 */
using System;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;

namespace Datadog.VisualStudio.Shared.ActionBars;

internal class SignInActionBar : BaseActionBar, ISignInActionBar
{
    /// <summary>
    /// Kept here because the base class's logger field is private.
    /// </summary>
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly IUserSettings userSettings;

    public SignInActionBar(ILogger logger, IDispatcher dispatcher, IUserSettings userSettings, ISessionContext session)
        : base(logger, dispatcher)
    {
        this.logger = logger;
        this.session = session;
        this.userSettings = userSettings;
    }

    protected override Task<InfoBar> CreateAsync()
    {
        InfoBarTextSpan[] text;
        // No account gets the first sign-in text, and an expired account gets the
        // re-authentication text.
        if (session.Account == null)
        {
            text = [new InfoBarTextSpan("Please sign in with your Datadog account")];
        }
        else if (session.Account.Expired)
        {
            text = [new InfoBarTextSpan("Your authentication session has expired. Please sign in with your Datadog account")];
        }
        else
        {
            throw new InvalidOperationException("User already signed in.");
        }

        // The enum value given to each link comes back as e.ActionItem.ActionContext in
        // HandleActionItem.
        InfoBarHyperlink[] actions =
        [
            new InfoBarHyperlink("Sign In", SignInAction.SignIn),
            new InfoBarHyperlink("Don't Show Again", SignInAction.Suppress)
        ];

        var model = new InfoBarModel(text, actions, KnownMonikers.AddUser, isCloseButtonVisible: true);
        return VS.InfoBar.CreateAsync(model);
    }

    protected override void HandleActionItem(object sender, InfoBarActionItemEventArgs e)
    {
        try
        {
            // Throws when called off the UI thread. The catch below turns that into a logged
            // error, so the click is ignored.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(HandleActionItem));
            if (e.ActionItem.ActionContext is SignInAction action)
            {
                switch (action)
                {
                    case SignInAction.SignIn:
                        WeakReferenceMessenger.Default.Send(new SignInRequestMessage());
                        break;
                    case SignInAction.Suppress:
                        // The save is not awaited, so the bar closes right away. Save failures are
                        // logged inside SuppressAsync.
                        SuppressAsync().Forget();
                        Close();
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to handle action bar item '{ActionContext}'.", e?.ActionItem?.ActionContext);
        }
    }

    private async Task SuppressAsync()
    {
        try
        {
            // Set before saving, so the in-memory flag stays on even when SaveAsync fails.
            userSettings.DoNotShowSignInMessage = true;
            await userSettings.SaveAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to suppress sign-in message.");
        }
    }

    private enum SignInAction
    {
        SignIn,
        Reauthorize,
        Suppress
    }
}
