using System;
using System.Collections.Generic;
using System.IO;

namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// Maps source files to their language, and languages to the comment that starts a suppression.
/// </summary>
public static class LanguageUtils
{
    private static readonly Dictionary<string, LanguageEnumeration> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        { ".cs", LanguageEnumeration.CSharp },
        { ".py", LanguageEnumeration.Python },
        { ".js", LanguageEnumeration.Javascript },
        { ".jsx", LanguageEnumeration.Javascript },
        { ".mjs", LanguageEnumeration.Javascript },
        { ".ts", LanguageEnumeration.Typescript },
        { ".tsx", LanguageEnumeration.Typescript },
        { ".php", LanguageEnumeration.Php },
        { ".java", LanguageEnumeration.Java },
        { ".kt", LanguageEnumeration.Kotlin },
        { ".go", LanguageEnumeration.Go },
        { ".rb", LanguageEnumeration.Ruby },
        { ".rs", LanguageEnumeration.Rust },
        { ".swift", LanguageEnumeration.Swift },
        { ".c", LanguageEnumeration.C },
        { ".cpp", LanguageEnumeration.Cpp },
        { ".h", LanguageEnumeration.Cpp },
        { ".json", LanguageEnumeration.Json },
        { ".yml", LanguageEnumeration.Yaml },
        { ".yaml", LanguageEnumeration.Yaml },
        { ".tf", LanguageEnumeration.Terraform },
        { ".sql", LanguageEnumeration.Sql },
        { ".sh", LanguageEnumeration.Shell },
    };

    /// <summary>
    /// No file name gives Undefined; an extension that is not mapped gives NotSupported.
    /// </summary>
    public static LanguageEnumeration ParseFromFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return LanguageEnumeration.Undefined;
        }

        if (Path.GetFileName(fileName).Equals("Dockerfile", StringComparison.OrdinalIgnoreCase))
        {
            return LanguageEnumeration.Docker;
        }

        return Extensions.TryGetValue(Path.GetExtension(fileName), out var language) ? language : LanguageEnumeration.NotSupported;
    }

    public static string GetCommentSign(LanguageEnumeration language) => language switch
    {
        LanguageEnumeration.Python or LanguageEnumeration.Ruby or LanguageEnumeration.Yaml or LanguageEnumeration.Shell
            or LanguageEnumeration.Docker or LanguageEnumeration.Terraform => "# ",
        LanguageEnumeration.Sql => "-- ",
        _ => "// ",
    };
}
