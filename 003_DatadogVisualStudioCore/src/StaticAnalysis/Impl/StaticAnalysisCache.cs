/*
 * Holds static analysis rules in memory, grouped by language, so callers can look them up by
 * language or by rule id. Add sorts a flat rule list into per-language buckets. Add and Clear
 * record the current Unix time in milliseconds in LastUpdateTime, and Add also sets Initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;

namespace Datadog.VisualStudio.Core.StaticAnalysis.Impl
{
    public class StaticAnalysisCache : IStaticAnalysisCache
    {
        private readonly IDictionary<LanguageEnumeration, StaticAnalysisLanguageRules> cachedRules = new Dictionary<LanguageEnumeration, StaticAnalysisLanguageRules>();
        public bool Initialized { get; set; } = false;
        public long LastUpdateTime { get; set; }

        public int Count => cachedRules.Count;

        /// <summary>
        /// A null language entry or a null rule list counts as zero.
        /// </summary>
        public int RulesCount => cachedRules.Sum(item => item.Value?.Rules?.Count ?? 0);

        public IList<StaticAnalysisRule> Get(LanguageEnumeration language)
        {
            if (cachedRules.TryGetValue(language, out var rules)
            && rules != null)
            {
                // A missing language, a null entry or an empty or null list all return the shared
                // empty array, so this overload never returns null.
                if (rules.Rules?.Count > 0)
                {
                    return rules.Rules;
                }
            }

            return Array.Empty<StaticAnalysisRule>();
        }

        public void Clear()
        {
            if (cachedRules.Count > 0)
            {
                cachedRules.Clear();
                // Clearing a cache that is already empty leaves LastUpdateTime unchanged.
                LastUpdateTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            }
        }

        public void Add(IList<StaticAnalysisRule> rules)
        {
            foreach (var rule in rules)
            {
                // Parsing ignores case. Rules whose language name does not parse, or parses to
                // NotSupported, are skipped without notice.
                if (Enum.TryParse(rule.LanguageName, true, out LanguageEnumeration language) &&
                    language != LanguageEnumeration.NotSupported)
                {
                    if (cachedRules.TryGetValue(language, out var existingRules))
                    {
                        // Rules are appended, so adding the same list twice stores each rule
                        // twice.
                        existingRules.Rules.Add(rule);
                    }
                    else
                    {
                        var languageRules = new StaticAnalysisLanguageRules()
                        {
                            Language = language,
                            Rules = new List<StaticAnalysisRule>()
                            {
                                rule
                            }
                        };

                        cachedRules.Add(languageRules.Language, languageRules);
                    }
                }
            }

            // This runs even when the list is empty or every rule was skipped.
            LastUpdateTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Initialized = true;
        }

        public StaticAnalysisRule Get(LanguageEnumeration language, string ruleId)
        {
            if (!cachedRules.TryGetValue(language, out var rules))
            {
                return null;
            }

            // Ids are compared case-sensitively and the first match wins. Returns null when
            // nothing matches.
            return rules.Rules?.FirstOrDefault(r => r.Id == ruleId);
        }

        public bool Contains(LanguageEnumeration language)
        {
            if (cachedRules.Count == 0)
            {
                return false;
            }

            return cachedRules.ContainsKey(language);
        }
    }
}
