namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// A browser window for signing in. Address is the page to open and then the page last navigated
/// to; RequestClose is asked on each navigation whether the sign-in has ended.
/// </summary>
public interface IAuthenticationView : IView
{
    string Address { get; set; }

    Func<bool> RequestClose { get; set; }

    bool? ShowModal();
}
