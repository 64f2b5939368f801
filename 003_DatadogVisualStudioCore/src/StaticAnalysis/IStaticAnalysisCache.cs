/*
 * Defines a store of static analysis rules grouped by language. Add fills it and Clear empties it,
 * and rules are looked up by language or by language and rule id.
 */
using System.Collections.Generic;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;

namespace Datadog.VisualStudio.Core.StaticAnalysis
{
	public interface IStaticAnalysisCache
	{
		int Count { get; }

		/// <summary>
		/// Total number of rules in all languages
		/// </summary>
		int RulesCount { get; }

		bool Initialized { get; set; }

		/// <summary>
		/// The setter is internal, so only code in the same assembly can change the update time.
		/// </summary>
		long LastUpdateTime { get; internal set; }

		void Clear();

		void Add(IList<StaticAnalysisRule> rules);

		bool Contains(LanguageEnumeration language);

		IList<StaticAnalysisRule> Get(LanguageEnumeration language);

		StaticAnalysisRule Get(LanguageEnumeration language, string ruleId);
	}
}
