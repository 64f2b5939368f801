using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The bar offering static analysis for a language; set Language and FirstTime before showing it.
/// </summary>
public interface IStaticAnalysisActionBar
{
    bool FirstTime { get; set; }

    LanguageEnumeration Language { get; set; }

    bool IsVisible { get; }

    Task ShowAsync();

    void Close();
}
