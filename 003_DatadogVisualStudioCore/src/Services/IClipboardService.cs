/*
 * Places a piece of text on the clipboard, as a single operation.
 */
namespace Datadog.VisualStudio.Core.Services;

public interface IClipboardService
{
    void SetText(string text);
}
