/*
 * Shows a Visual Studio info bar saying that anonymous usage data is collected, with inline links
 * to the privacy policy and licence agreement. Clicks come back through HandleActionItem as a
 * private enum value. The two policy links open pages and leave the bar up, OK saves consent and
 * closes the bar, and Manage settings opens the options page and closes the bar. OnClose and
 * AcceptAsync share the SendUsageStatistics setting: closing while it is still null records
 * consent as true, and a value that is already set is kept.
 */
using System;
using System.Threading.Tasks;

using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Views;

using global::Community.VisualStudio.Toolkit.DependencyInjection;
using Datadog.VisualStudio.Shared.Views;

using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;

using Community.VisualStudio.Toolkit;

namespace Datadog.VisualStudio.Shared.ActionBars;

/// <summary>
/// Defines an infobar that provides notice that telemetry is shared with Datadog to improve the
/// VS extension.
/// </summary>
internal class TelemetryActionBar : BaseActionBar, ITelemetryActionBar
{
    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly IUserSettings userSettings;
    private readonly DIToolkitPackage package;

    public TelemetryActionBar(
        DIToolkitPackage package,
        ILogger logger,
        IDispatcher dispatcher,
        IUserSettings userSettings,
        INavigator navigator)
        : base(logger, dispatcher)
    {
        this.logger = logger;
        this.navigator = navigator;
        this.userSettings = userSettings;
        this.package = package;
    }

    protected override Task<InfoBar?> CreateAsync()
    {
        // Hyperlinks placed among the text spans appear inline in the message, and their actions
        // arrive through the same handler as the buttons below.
        var textSpans = new[]
        {
            new InfoBarTextSpan("Help us improve the Datadog extension by allowing us to collect anonymous usage data, in accordance with the "),
            new InfoBarHyperlink("Privacy Policy", Action.PrivacyPolicy),
            new InfoBarTextSpan(" and "),
            new InfoBarHyperlink("End-User License Agreement", Action.EULA),
        };

        var hyperLinks = new[]
        {
            new InfoBarHyperlink("OK", Action.Accept),
            new InfoBarHyperlink("Manage settings...", Action.ManageSettings),
        };

        var infoBarModel = new InfoBarModel(textSpans, hyperLinks, KnownMonikers.UsageBasedOptimization, true);

        return VS.InfoBar.CreateAsync(infoBarModel);
    }

    protected override void HandleActionItem(object sender, InfoBarActionItemEventArgs e)
    {
        try
        {
            // Off the UI thread this throws, and the catch below logs it, so no navigation or
            // settings change happens.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(HandleActionItem));

            var action = e.ActionItem.ActionContext;
            if (action is Action linkAction)
            {
                switch (linkAction)
                {
                    case Action.PrivacyPolicy:
                        navigator.TryNavigate("https://www.product.example/legal/privacy/");
                        break;

                    case Action.EULA:
                        navigator.TryNavigate("https://www.product.example/legal/eula/");
                        break;

                    case Action.Accept:
                        // AcceptAsync sets the flag synchronously before its first await, so any
                        // null check made while closing already sees true and does not save a
                        // second time.
                        AcceptAsync().Forget();
                        Close();
                        break;

                    case Action.ManageSettings:
                        package.ShowOptionPage(typeof(UserSettingsPage));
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

    /// <summary>
    /// Closing accepts only while consent is unanswered, so an answer given on the options page
    /// (Manage settings...) stands.
    /// </summary>
    protected override void OnClose()
    {
        // Null means the user has not answered, and an explicit true or false is never overwritten
        // here.
        if (userSettings.SendUsageStatistics is null)
        {
            AcceptAsync().Forget();
        }
    }

    private async Task AcceptAsync()
    {
        try
        {
            // The assignment takes effect before the save completes, so readers see true even
            // while saving is in progress.
            userSettings.SendUsageStatistics = true;
            await userSettings.SaveAsync();
        }
        catch (Exception ex)
        {
            // Callers fire this without awaiting, so errors from the setter or the save are logged
            // here and not rethrown.
            logger.LogError(ex, "Failed to save user settings.");
        }
    }

    private enum Action
    {
        Accept,
        ManageSettings,
        PrivacyPolicy,
        EULA,
    }
}
