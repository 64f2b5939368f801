/*
 * Names languages; Unknown is pinned to 0 and the rest number upward in declared order, so
 * inserting a member shifts every later value.
 */
namespace Datadog.VisualStudio.Core.Models;

public enum LanguageEnumeration
{
    Unknown = 0,
    Coldfusion,
    Docker,
    Objectivec,
    Twig,
    Terraform,
    Json,
    Yaml,
    Typescript,
    Swift,
    Solidity,
    Sql,
    Shell,
    Scala,
    Scss,
    Sass,
    Rust,
    Ruby,
    Php,
    Python,
    Perl,
    Markdown,
    Kotlin,
    Javascript,
    Java,
    Html,
    Haskell,
    Go,
    Dart,
    CSharp,
    Css,
    Cpp,
    C,
    Apex,
    Undefined,
    NotSupported,
}
