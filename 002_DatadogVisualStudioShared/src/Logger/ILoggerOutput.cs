using System.Threading.Tasks;

namespace Datadog.VisualStudio.Shared.Logger;

/// <summary>
/// Provides methods for handling logger output.
/// </summary>
internal interface ILoggerOutput
{
    /// <summary>
    /// Both members return tasks, so callers must await them to see any failures.
    /// </summary>
    Task InitializeAsync();

    Task WriteAsync(string message);
}
