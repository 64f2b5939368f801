using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;

namespace Datadog.VisualStudio.Core.StaticAnalysis
{
	/// <summary>
	/// PingAsync signals a dead server by throwing, while IsServerAvailableAsync answers with a
	/// bool instead.
	/// </summary>
	public interface IStaticAnalyzerClient
	{
		/// <summary>
		/// Nullable, so null means no port has been set.
		/// </summary>
		int? Port { get; set; }

		/// <summary>
		/// Checks if the server is ready to accept requests.
		/// Throws an exception if the server is not responding.
		/// </summary>
		Task PingAsync();

		/// <summary>
		/// Requests the server to shutdown
		/// </summary>
		Task ShutdownAsync();

		/// <summary>
		/// Checks whether the server is responding to requests
		/// </summary>
		Task<bool> IsServerAvailableAsync();

		/// <summary>
		/// Analyzes a specified request
		/// </summary>
		Task<StaticAnalysisResponse> AnalyzeAsync(StaticAnalysisRequest request, CancellationToken cancellationToken);

		/// <summary>
		/// Gets all available rule sets from all languages
		/// </summary>
		Task<IList<string>> GetRulesetsAsync(string configuration);

		/// <summary>
		/// Gets all available rule sets for a specified language
		/// </summary>
		Task<IList<string>> GetDefaultRulesetsAsync(string language);

		/// <summary>
		/// Gets a ruleset by Id.
		/// </summary>
		Task<StaticAnalysisRuleset> GetRulesetAsync(string ruleset);

		/// <summary>
		/// Checks if a project can be onboarded onto static analysis by checking for existing configurations.
		/// </summary>
		Task<bool> CanOnboardAsync(string configuration);

		/// <summary>
		/// Adds a new ruleset to a project configuration.
		/// </summary>
		Task<string> AddRulesetsAsync(AddRulesetsRequest request);

		/// <summary>
		/// Creates a rule suppression by adding a suppression definition to the project's configuration.
		/// </summary>
		Task<string> SuppressRuleAsync(SuppressRuleRequest request);
	}
}
