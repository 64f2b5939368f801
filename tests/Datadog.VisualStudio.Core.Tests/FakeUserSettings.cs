using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Settings;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>
/// Settings kept in memory, for tests that need only the values.
/// </summary>
public class FakeUserSettings : IUserSettings
{
    public event Action<IUserSettings> OnSaved;
    public bool FirstTimeInstallation { get; set; }
    public string InstallationId { get; set; }
    public string DefaultURL { get; set; }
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
    public void Load() { }
    public Task SaveAsync() { OnSaved?.Invoke(this); return Task.CompletedTask; }
    public Task LoadAsync() => Task.CompletedTask;
}
