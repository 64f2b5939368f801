namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// A tag marking a log statement in the editor, shown by the log insight adornment.
/// </summary>
public interface ILogInsightAdornmentTag : IAdornmentTag
{
}
