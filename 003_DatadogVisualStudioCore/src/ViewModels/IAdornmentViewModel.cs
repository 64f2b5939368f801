using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.ViewModels;

public interface IAdornmentViewModel
{
    /// <summary>
    /// Takes the tag's data; false when the tag is not one this view model shows.
    /// </summary>
    bool Update(IAdornmentTag tag);
}
