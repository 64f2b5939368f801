using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;

namespace Datadog.VisualStudio.Core.StaticAnalysis
{
	/// <summary>
	/// Manages the Static Analyzer
	/// </summary>
	public interface IStaticAnalysisManager
	{
		/// <summary>
		/// Readiness is split into separate flags (installed, initialized, rules loaded, ready)
		/// rather than one state.
		/// </summary>
		bool IsReady { get; }

		bool IsInstalled { get; }

		long CacheLastUpdateTime { get; }

		bool RulesLoaded { get; }

		bool IsInitialized { get; }

		bool HasRules { get; }

		int RulesCount { get; }

		Task InitializeAsync();

		Task StartAsync();

		Task KeepAliveAsync();

		Task CheckForUpdatesAsync();

		Task CheckConfigurationAsync();

		/// <summary>
		/// Onboarding is checked and performed per language, not per solution.
		/// </summary>
		Task OnboardingCheckAsync(LanguageEnumeration language);

		Task OnboardAsync(LanguageEnumeration language);

		/// <summary>
		/// Both overloads take the file name, text, language and encoding, and honour a
		/// cancellation token.
		/// </summary>
		Task<IReadOnlyCollection<StaticAnalysisViolation>> AnalyzeAsync(string fileName, string text, LanguageEnumeration language, string encoding, CancellationToken cancellationToken);

		/// <summary>
		/// Returns the same read-only violation collection type as AnalyzeAsync.
		/// </summary>
		Task<IReadOnlyCollection<StaticAnalysisViolation>> TryAnalyzeAsync(string fileName, string text, LanguageEnumeration language, string encoding, CancellationToken cancellationToken);

		/// <summary>
		/// Excludes a language from analysis
		/// </summary>
		Task ExcludeLanguageAsync(LanguageEnumeration language);

		/// <summary>
		/// Ensures the server is ready to analyze requests 
		/// </summary>
		Task EnsureReadyAsync();

		/// <summary>
		/// Determines if an item can be analyzed
		/// </summary>
		bool IsAnalyzable(SolutionItemInfo info);
	}
}
