namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Asks how to open a file whose code insight comes from another commit.
/// </summary>
public interface IOpenFileVersionView : IView
{
    OpenFileVersionDialogResult Result { get; }

    bool? ShowModal();
}

public enum OpenFileVersionDialogResult
{
    Preview,
    Checkout,
    OpenCurrent,
}
