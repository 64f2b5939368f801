/*
 * Maps a file name to a language value, first by a Dockerfile name prefix and otherwise by a
 * case-insensitive extension table. It also maps a language to its line-comment prefix.
 * GetCommentSign falls back to "// " for every language it does not list, including NotSupported
 * and Undefined, so any result of ParseFromFileName gets a prefix.
 */
namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// Tells a file's language by its name, and how that language writes a line comment.
/// </summary>
public static class LanguageUtils
{
    /// <summary>
    /// Keys carry the leading dot, as Path.GetExtension returns them, and match in any case, so
    /// ".PY" and ".py" both give Python. ".h" maps to C, not Cpp.
    /// </summary>
    private static readonly Dictionary<string, LanguageEnumeration> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        { ".cfm", LanguageEnumeration.Coldfusion }, { ".cfc", LanguageEnumeration.Coldfusion },
        { ".m", LanguageEnumeration.Objectivec }, { ".twig", LanguageEnumeration.Twig },
        { ".tf", LanguageEnumeration.Terraform }, { ".json", LanguageEnumeration.Json },
        { ".yaml", LanguageEnumeration.Yaml }, { ".yml", LanguageEnumeration.Yaml },
        { ".ts", LanguageEnumeration.Typescript }, { ".tsx", LanguageEnumeration.Typescript },
        { ".swift", LanguageEnumeration.Swift }, { ".sol", LanguageEnumeration.Solidity },
        { ".sql", LanguageEnumeration.Sql }, { ".sh", LanguageEnumeration.Shell },
        { ".scala", LanguageEnumeration.Scala }, { ".scss", LanguageEnumeration.Scss },
        { ".sass", LanguageEnumeration.Sass }, { ".rs", LanguageEnumeration.Rust },
        { ".rb", LanguageEnumeration.Ruby }, { ".php", LanguageEnumeration.Php },
        { ".py", LanguageEnumeration.Python }, { ".pl", LanguageEnumeration.Perl },
        { ".md", LanguageEnumeration.Markdown }, { ".kt", LanguageEnumeration.Kotlin },
        { ".js", LanguageEnumeration.Javascript }, { ".jsx", LanguageEnumeration.Javascript },
        { ".mjs", LanguageEnumeration.Javascript }, { ".java", LanguageEnumeration.Java },
        { ".html", LanguageEnumeration.Html }, { ".htm", LanguageEnumeration.Html },
        { ".hs", LanguageEnumeration.Haskell }, { ".go", LanguageEnumeration.Go },
        { ".dart", LanguageEnumeration.Dart }, { ".cs", LanguageEnumeration.CSharp },
        { ".css", LanguageEnumeration.Css }, { ".cpp", LanguageEnumeration.Cpp },
        { ".cc", LanguageEnumeration.Cpp }, { ".hpp", LanguageEnumeration.Cpp },
        { ".c", LanguageEnumeration.C }, { ".h", LanguageEnumeration.C },
        { ".cls", LanguageEnumeration.Apex },
    };

    /// <summary>
    /// "src/app.py" gives Python and "Dockerfile" gives Docker; a name with any other extension
    /// gives NotSupported, and no name gives Undefined.
    /// </summary>
    public static LanguageEnumeration ParseFromFileName(string fileName)
    {
        // A null or empty name returns Undefined before any Path call is made.
        if (string.IsNullOrEmpty(fileName))
        {
            return LanguageEnumeration.Undefined;
        }

        // Only the last path segment is tested, so "build/Dockerfile.dev" gives Docker. Because
        // this runs before the extension lookup, "Dockerfile.json" also gives Docker rather than
        // Json.
        if (Path.GetFileName(fileName).StartsWith("Dockerfile", StringComparison.OrdinalIgnoreCase))
        {
            return LanguageEnumeration.Docker;
        }

        // A name without an extension gets an empty string from GetExtension, which is not a key,
        // so "Makefile" gives NotSupported.
        return Extensions.TryGetValue(Path.GetExtension(fileName), out var language) ? language : LanguageEnumeration.NotSupported;
    }

    /// <summary>
    /// The start of a line comment with its space, such as "// " for C# or "# " for Python.
    /// </summary>
    public static string GetCommentSign(LanguageEnumeration language) => language switch
    {
        LanguageEnumeration.Python or LanguageEnumeration.Ruby or LanguageEnumeration.Perl or LanguageEnumeration.Shell
            or LanguageEnumeration.Yaml or LanguageEnumeration.Docker or LanguageEnumeration.Terraform => "# ",
        LanguageEnumeration.Sql or LanguageEnumeration.Haskell => "-- ",
        _ => "// ",
    };
}
