namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// Runs work on the user interface thread.
/// </summary>
public interface IDispatcher
{
    bool CheckAccess();

    void Invoke(Action action);

    void FireAndForget(Action action);

    Task SwitchToMainThreadAsync();

    /// <summary>
    /// Holds off the dispatcher's processing until the returned object is disposed.
    /// </summary>
    IDisposable DisableProcessing();
}
