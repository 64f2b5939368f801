namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Asks what to do with pending changes before another commit is checked out.
/// </summary>
public interface IOpenFilePendingChangesView : IView
{
    PendingChangesDialogResult Result { get; }

    bool? ShowModal();
}

public enum PendingChangesDialogResult
{
    Stash,
    ForceChange,
}
