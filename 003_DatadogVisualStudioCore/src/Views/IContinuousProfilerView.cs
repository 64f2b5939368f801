namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The continuous profiler tool window's content.
/// </summary>
public interface IContinuousProfilerView : IView
{
}
