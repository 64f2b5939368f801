/*
 * Opens a file, as described by an OpenFileRequest, asynchronously.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Managers;

public interface IOpenFileManager
{
    Task OpenFileAsync(OpenFileRequest request);
}
