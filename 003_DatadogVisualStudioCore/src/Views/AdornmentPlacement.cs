namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Where an adornment sits relative to the code it belongs to.
/// </summary>
public enum AdornmentPlacement
{
    Bottom,
    Left,
    SpaceAbove,
}
