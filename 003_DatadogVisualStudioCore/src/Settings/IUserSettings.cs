/*
 * Describes persisted user settings: account and sign-in data, feature toggles and static analyzer
 * configuration. They can be loaded synchronously or asynchronously and saved asynchronously, and
 * OnSaved carries the settings instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Settings
{
    public interface IUserSettings
    {
	    event Action<IUserSettings> OnSaved;

	    bool FirstTimeInstallation { get; set; }

	    string InstallationId { get; set; }

	    string DefaultURL { get; set; }

	    string SamlOrganizationId { get; set; }

	    string AccountId { get; set; }

	    List<Account> Accounts { get; set; }

	    bool DoNotShowSignInMessage { get; set; }

	    /// <summary>
	    /// Nullable, so an unset choice is distinct from an explicit yes or no.
	    /// </summary>
	    bool? SendUsageStatistics { get; set; }

		bool ShowLogsNavigation { get; set; }

		bool ShowCodeInsights { get; set; }

		/// <summary>
		/// Nullable, so an unset port is distinct from any number.
		/// </summary>
		int? StaticAnalyzerPort { get; set; }

		string StaticAnalyzerPath { get; set; }

		bool StaticAnalyzerUpdatesEnabled { get; set; }

		bool StaticAnalysisEnabled { get; set; }

		List<string> StaticAnalysisExcludedLanguages { get; set; }

		void Load();

		Task SaveAsync();

		Task LoadAsync();
	}
}
