/*
 * Reads and writes, by reflection, only the properties declared on IUserSettings, each stored
 * under its property name in a single JSON object. Load runs from the constructor and logs any
 * failure instead of throwing, leaving the defaults set below. SaveAsync rewrites the whole file
 * before it notifies anyone. SessionContext receives the saved message and reads the account
 * again.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Settings;

/// <summary>
/// The user's settings, kept as a JSON file under the local application data folder (or the path
/// given). Loaded when created; each save tells OnSaved handlers and sends UserSettingsSavedMessage.
/// </summary>
public class UserSettings : IUserSettings
{
    /// <summary>
    /// Shared by load and save. It sets no naming policy, so the JSON keys are exactly the property
    /// names.
    /// </summary>
    private static readonly JsonSerializerOptions options = new() { WriteIndented = true };
    private readonly ILogger logger;
    private readonly string path;

    public UserSettings(ILogger logger, string path = null)
    {
        this.logger = logger;
        // The same folder FileSystem.GetAppDataPath gives.
        this.path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Datadog", "VisualStudio", "settings.json");
        Load();
    }

    public event Action<IUserSettings> OnSaved;

    /// <summary>
    /// Stays true until a file storing false is loaded.
    /// </summary>
    public bool FirstTimeInstallation { get; set; } = true;

    public string InstallationId { get; set; }

    public string DefaultURL { get; set; } = Consts.DefaultURL;

    public string SamlOrganizationId { get; set; }

    public string AccountId { get; set; }

    public List<Account> Accounts { get; set; } = [];

    public bool DoNotShowSignInMessage { get; set; }

    public bool? SendUsageStatistics { get; set; }

    public bool ShowLogsNavigation { get; set; } = true;

    public bool ShowCodeInsights { get; set; } = true;

    /// <summary>
    /// Null means StaticAnalysisManager uses Consts.StaticAnalyzerDefaultPort for both server and
    /// client.
    /// </summary>
    public int? StaticAnalyzerPort { get; set; }

    /// <summary>
    /// Null or empty makes StaticAnalysisManager use the StaticAnalyzer folder under the app data
    /// path.
    /// </summary>
    public string StaticAnalyzerPath { get; set; }

    public bool StaticAnalyzerUpdatesEnabled { get; set; } = true;

    public bool StaticAnalysisEnabled { get; set; } = true;

    /// <summary>
    /// Holds LanguageEnumeration.ToString() names, which StaticAnalysisManager compares exactly and
    /// case-sensitively.
    /// </summary>
    public List<string> StaticAnalysisExcludedLanguages { get; set; } = [];

    /// <summary>
    /// Each stored field replaces the value in memory; fields the file lacks keep theirs.
    /// </summary>
    public void Load()
    {
        try
        {
            if (!File.Exists(path))
            {
                return;
            }

            // A malformed file throws here and is logged below. Properties already assigned by the
            // loop before a failing one keep their new values.
            var values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path));
            // Keys in the file that match no interface property are ignored. On an interface type,
            // GetProperties returns no inherited-interface properties.
            foreach (var property in typeof(IUserSettings).GetProperties())
            {
                if (values.TryGetValue(property.Name, out var value))
                {
                    // Converts to the declared type, so a stored null for StaticAnalyzerPort gives
                    // null, while a value of the wrong JSON kind throws and ends the loading.
                    property.SetValue(this, value.Deserialize(property.PropertyType, options));
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to load user settings from '{Path}'.", path);
        }
    }

    /// <summary>
    /// Loading is synchronous; this only wraps it.
    /// </summary>
    public Task LoadAsync()
    {
        Load();
        return Task.CompletedTask;
    }

    public async Task SaveAsync()
    {
        // The values are typed object, so System.Text.Json writes each by its runtime type;
        // Account entries keep all their public properties.
        var values = typeof(IUserSettings).GetProperties().ToDictionary(property => property.Name, property => property.GetValue(this));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Handlers run only after the stream is closed, so one that calls Load reads the complete
        // file.
        using (var stream = File.Create(path))
        {
            await JsonSerializer.SerializeAsync(stream, values, options);
        }

        OnSaved?.Invoke(this);
        WeakReferenceMessenger.Default.Send(new UserSettingsSavedMessage(this));
    }
}
