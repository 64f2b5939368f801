using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Views;

public interface IViewFactory
{
    T Create<T>() where T : IView;

    /// <summary>
    /// The adornment view for the tag, with its view model updated from it.
    /// </summary>
    IView Create(IAdornmentTag tag);
}
