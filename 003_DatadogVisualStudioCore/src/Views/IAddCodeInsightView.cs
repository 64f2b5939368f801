namespace Datadog.VisualStudio.Core.Views;

public interface IAddCodeInsightView : IView
{
    /// <summary>
    /// True when the user confirmed the dialog.
    /// </summary>
    bool? ShowModal();
}
