namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Lets the user pick one of several symbols; SelectedItem holds the choice when ShowModal
/// returns true.
/// </summary>
public interface ISelectSymbolView : IView
{
    IEnumerable<object> Items { get; set; }

    object SelectedItem { get; set; }

    bool? ShowModal();
}
