/*
 * Adds no members to IView; a status bar view only carries a DataContext.
 */
namespace Datadog.VisualStudio.Core.Views;

public interface IStatusBarView : IView
{
}
