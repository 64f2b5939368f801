/*
 * Builds and handles a Visual Studio info bar that offers to turn on static analysis scanning for
 * one language. The caller sets Language and FirstTime before the bar is created. CreateAsync
 * turns them into the message and link captions. HandleActionItem maps each clicked link's action
 * context back to a private enum, then starts onboarding, opens a help page, or excludes the
 * language through the static analysis manager. Onboarding and exclusion close the bar, while the
 * help link leaves it open.
 */
using System;
using System.Threading.Tasks;

using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.Views;

using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;

using Community.VisualStudio.Toolkit;

namespace Datadog.VisualStudio.Shared.ActionBars;

/// <summary>
/// Defines an information bar that offers to enable static analysis for a language.
/// </summary>
internal class StaticAnalysisActionBar : BaseActionBar, IStaticAnalysisActionBar
{
    private const string LearnMoreUrl = "https://docs.product.example/code_analysis/static_analysis/";

    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly IStaticAnalysisManager manager;

    public StaticAnalysisActionBar(ILogger logger, INavigator navigator, IDispatcher dispatcher, IStaticAnalysisManager manager)
        : base(logger, dispatcher)
    {
        this.logger = logger;
        this.navigator = navigator;
        this.manager = manager;
    }

    public bool FirstTime { get; set; }

    public LanguageEnumeration Language { get; set; }

    protected override Task<InfoBar?> CreateAsync()
    {
        // Enum.GetName returns the member name of Language, so a member named Python gives "Enable
        // Python scanning..."; for an undefined value it returns null and the name is left blank.
        var langString = Enum.GetName(typeof(LanguageEnumeration), Language);
        var textSpans = new[]
        {
            new InfoBarTextSpan($"Enable {langString} scanning with Datadog Static Analysis"),
        };

        var hyperLinks = new[]
        {
            new InfoBarHyperlink(FirstTime ? "Create configuration file" : "Update configuration file", InfoBarAction.Onboard),
            new InfoBarHyperlink("Learn more", InfoBarAction.Info),
            new InfoBarHyperlink("Don't show again", InfoBarAction.Suppress),
        };

        // The final argument shows the bar's close button.
        var infoBarModel = new InfoBarModel(textSpans, hyperLinks, KnownMonikers.CodeInformation, true);

        return VS.InfoBar.CreateAsync(infoBarModel);
    }

    protected override void HandleActionItem(object sender, InfoBarActionItemEventArgs e)
    {
        try
        {
            // Off the UI thread this throws, and the catch below logs it, so no action runs.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(HandleActionItem));

            var action = e.ActionItem.ActionContext;
            // Action contexts of any other type are ignored.
            if (action is InfoBarAction linkAction)
            {
                switch (linkAction)
                {
                    case InfoBarAction.Onboard:
                        // The task is not awaited, so the bar closes at once and later failures of
                        // the task never reach this handler's catch.
                        manager.OnboardAsync(Language).Forget();
                        Close();
                        break;

                    case InfoBarAction.Info:
                        // The bar stays open so the user can still pick onboarding or suppression.
                        navigator.TryNavigate(LearnMoreUrl);
                        break;

                    case InfoBarAction.Suppress:
                        manager.ExcludeLanguageAsync(Language).Forget();
                        Close();
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // The null-conditional access keeps the logging call from throwing when e or its
            // action item is null.
            logger.LogError(ex, "Failed to handle action bar item '{ActionContext}'.", e?.ActionItem?.ActionContext);
        }
    }

    private enum InfoBarAction
    {
        Onboard,
        Info,
        Suppress,
    }
}
