namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The bar asking to share anonymous usage data.
/// </summary>
public interface ITelemetryActionBar
{
    Task ShowAsync();
}
