using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>In place of the Windows credential store.</summary>
public class MemoryCredentialStore : ICredentialStore
{
    private readonly Dictionary<string, string> entries = [];

    public bool SaveAccessToken(string key, string accessToken) => Save("access-" + key, accessToken);

    public bool SaveRefreshToken(string key, string refreshToken) => Save("refresh-" + key, refreshToken);

    public bool DeleteAccessToken(string key) => entries.Remove("access-" + key);

    public bool DeleteRefreshToken(string key) => entries.Remove("refresh-" + key);

    public bool GetAccessToken(string key, out ICredential credential) => TryGet("access-" + key, out credential);

    public bool GetRefreshToken(string key, out ICredential credential) => TryGet("refresh-" + key, out credential);

    private bool Save(string key, string value)
    {
        entries[key] = value;
        return true;
    }

    private bool TryGet(string key, out ICredential credential)
    {
        credential = entries.TryGetValue(key, out var value) ? new Credential { Password = value } : null;
        return credential != null;
    }
}

/// <summary>In place of the options page's settings store.</summary>
public class MemoryUserSettings : IUserSettings
{
    public event Action<IUserSettings> OnSaved;

    public bool FirstTimeInstallation { get; set; }

    public string InstallationId { get; set; }

    public string DefaultURL { get; set; } = Consts.DefaultURL;

    public string SamlOrganizationId { get; set; }

    public string AccountId { get; set; }

    public List<Account> Accounts { get; set; }

    public bool DoNotShowSignInMessage { get; set; }

    public bool? SendUsageStatistics { get; set; }

    public bool ShowLogsNavigation { get; set; }

    public bool ShowCodeInsights { get; set; }

    public int? StaticAnalyzerPort { get; set; }

    public string StaticAnalyzerPath { get; set; }

    public bool StaticAnalyzerUpdatesEnabled { get; set; }

    public bool StaticAnalysisEnabled { get; set; }

    public List<string> StaticAnalysisExcludedLanguages { get; set; }

    public void Load()
    {
    }

    public Task SaveAsync()
    {
        OnSaved?.Invoke(this);
        return Task.CompletedTask;
    }

    public Task LoadAsync() => Task.CompletedTask;
}

/// <summary>In place of the Visual Studio session state (solution, documents, signed-in account).</summary>
public class MemorySessionContext : ISessionContext
{
    public bool IsSignedIn => Account != null;

    public bool IsSolutionOpen { get; set; }

    public bool IsInitializing { get; set; }

    public bool IsShuttingDown { get; set; }

    public bool IsDirty { get; set; }

    public Account Account { get; set; }

    public HostEnvironment Environment { get; set; }

    public string EnvironmentSlug => Environment?.Slug;

    public Timeframe Timeframe { get; set; } = Timeframe.Default();

    public string ActiveDocument { get; set; }

    public List<string> Services { get; set; } = [];

    public CodeInsightScope CodeInsightsScope { get; set; }

    public CodeInsightsExclusionList CodeInsightsExclusionList { get; set; }

    public string CodeInsightsGroupBy { get; set; }
}
