/*
 * Fixed set of languages that static analysis handles; IsSupported answers membership, rejecting
 * Undefined before the set lookup.
 */
using System.Collections.Generic;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.StaticAnalysis;

public static class SupportedLanguages
{
    private static readonly ISet<LanguageEnumeration> languages = new HashSet<LanguageEnumeration>()
    {
        LanguageEnumeration.Php,
        LanguageEnumeration.Python,
        LanguageEnumeration.Javascript,
        LanguageEnumeration.Typescript,
        LanguageEnumeration.CSharp,
    };

    public static bool IsSupported(LanguageEnumeration language)
    {
        // Undefined is not in the set, so the explicit check only skips the lookup.
        return language != LanguageEnumeration.Undefined && languages.Contains(language);
    }
}
