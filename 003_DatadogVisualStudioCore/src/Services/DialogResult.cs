namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// The button a dialog was closed with; the values are those of the message box results.
/// </summary>
public enum DialogResult
{
    None = 0,
    OK = 1,
    Cancel = 2,
    Abort = 3,
    Retry = 4,
    Ignore = 5,
    Yes = 6,
    No = 7,
}
