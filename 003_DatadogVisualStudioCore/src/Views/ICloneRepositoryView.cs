namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// Asks where to clone a repository; LocalPath holds the folder when ShowModal returns true.
/// </summary>
public interface ICloneRepositoryView : IView
{
    string LocalPath { get; set; }

    bool? ShowModal();
}
