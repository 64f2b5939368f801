namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// The extension's own log, written to its output pane.
/// </summary>
public interface ILogger
{
    void Log(Exception exception);

    void Log(Exception exception, string message);

    void Log(string message);

    Task LogAsync(string message);

    Task LogAsync(Exception exception);

    Task LogAsync(Exception exception, string message);
}
