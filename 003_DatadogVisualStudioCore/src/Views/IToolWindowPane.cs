namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Content of a tool window, told when its window is shown and hidden.
/// </summary>
public interface IToolWindowPane
{
    void OnShow();

    void OnHide();
}
