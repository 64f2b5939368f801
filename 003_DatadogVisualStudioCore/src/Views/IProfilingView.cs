namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The profile of one service in its own tool window; disposing it disposes its view model.
/// </summary>
public interface IProfilingView : IView, IToolWindowPane, IDisposable
{
}
