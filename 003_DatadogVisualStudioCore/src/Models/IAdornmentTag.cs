namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// A tag the editor shows as an adornment; its view model is chosen by the tag's kind.
/// </summary>
public interface IAdornmentTag
{
}
