namespace Datadog.VisualStudio.Core.Managers;

/// <summary>
/// Follows the documents opened, shown, saved and closed in the editor.
/// </summary>
public interface IDocumentManager
{
}
