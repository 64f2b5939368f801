namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The bar asking to sign in when there is no account or it has expired.
/// </summary>
public interface ISignInActionBar
{
    bool IsVisible { get; }

    Task ShowAsync();

    void Close();
}
