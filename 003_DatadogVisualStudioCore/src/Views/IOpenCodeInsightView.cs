namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// One code insight opened from a link; disposed when its window closes.
/// </summary>
public interface IOpenCodeInsightView : IView, IDisposable
{
}
