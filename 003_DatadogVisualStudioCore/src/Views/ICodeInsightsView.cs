namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The code insights tree; the toolbar commands group, expand and collapse it.
/// </summary>
public interface ICodeInsightsView : IView, IToolWindowPane
{
    /// <summary>
    /// Groups the insights by the value at the given property path, such as "Attributes.Kind".
    /// </summary>
    void GroupBy(string propertyName);

    void Expand();

    void Collapse();
}
