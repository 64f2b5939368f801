namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The main tool window's content.
/// </summary>
public interface IMainView : IView
{
}
