/*
 * Views share one settable DataContext object and no other member.
 */
namespace Datadog.VisualStudio.Core.Views;

public interface IView
{
    object DataContext { get; set; }
}
