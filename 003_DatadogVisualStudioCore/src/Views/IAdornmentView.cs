namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// A view the editor shows inside the text, beside the code its tag marks.
/// </summary>
public interface IAdornmentView : IView
{
    AdornmentPlacement Placement { get; }
}
