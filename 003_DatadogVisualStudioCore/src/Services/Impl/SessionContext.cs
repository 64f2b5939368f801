using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Settings;

namespace Datadog.VisualStudio.Core.Services.Impl;

/// <summary>
/// The session's state. The account is the stored one that AccountId names, read again whenever
/// the settings are saved; a change of account or of being signed in is sent on as
/// UserSignInMessage. The solution, start-up and active document follow their messages; the rest
/// is set by the commands and view models.
/// </summary>
public class SessionContext : ISessionContext,
    IRecipient<UserSettingsSavedMessage>,
    IRecipient<SolutionChangedMessage>,
    IRecipient<PackageInitializedMessage>,
    IRecipient<DocumentActivatedMessage>
{
    private readonly IUserSettings userSettings;

    /// <summary>
    /// The organization signed in to when the settings were last read: accounts are changed in
    /// place (Expired), so the account itself cannot tell what changed.
    /// </summary>
    private string signedInOrganization;

    public SessionContext(IUserSettings userSettings)
    {
        this.userSettings = userSettings;
        ReadAccount();
        WeakReferenceMessenger.Default.RegisterAll(this);
    }

    /// <summary>
    /// An expired account stays the session's account, but is not signed in.
    /// </summary>
    public bool IsSignedIn => Account is { Expired: false };

    public bool IsSolutionOpen { get; private set; }

    public bool IsInitializing { get; private set; } = true;

    /// <summary>
    /// Set by the package when Visual Studio closes it.
    /// </summary>
    public bool IsShuttingDown { get; set; }

    public bool IsDirty { get; set; }

    public Account Account { get; set; }

    public HostEnvironment Environment { get; set; }

    public string EnvironmentSlug => Environment?.Slug;

    public Timeframe Timeframe { get; set; }

    public string ActiveDocument { get; set; }

    public List<string> Services { get; set; } = [];

    public CodeInsightScope CodeInsightsScope { get; set; }

    public CodeInsightsExclusionList CodeInsightsExclusionList { get; set; } = CodeInsightsExclusionList.Default;

    public string CodeInsightsGroupBy { get; set; } = Consts.DefaultCodeInsightsGroupBy;

    public void Receive(UserSettingsSavedMessage message)
    {
        if (ReadAccount())
        {
            WeakReferenceMessenger.Default.Send(new UserSignInMessage(IsSignedIn));
        }
    }

    /// <summary>
    /// The linked services are the solution's own (the package reads them from the solution as it
    /// opens), so they are cleared when it closes.
    /// </summary>
    public void Receive(SolutionChangedMessage message)
    {
        IsSolutionOpen = message.IsSolutionOpen;
        if (!message.IsSolutionOpen)
        {
            Services = [];
            IsDirty = false;
        }
    }

    public void Receive(PackageInitializedMessage message) => IsInitializing = false;

    public void Receive(DocumentActivatedMessage message) => ActiveDocument = message.FilePath;

    /// <summary>
    /// True when the organization signed in to has changed.
    /// </summary>
    private bool ReadAccount()
    {
        var previous = signedInOrganization;
        Account = string.IsNullOrEmpty(userSettings.AccountId) ? null : userSettings.Accounts?.Find(account => account.OrganizationId == userSettings.AccountId);
        signedInOrganization = IsSignedIn ? Account.OrganizationId : null;
        return previous != signedInOrganization;
    }
}
