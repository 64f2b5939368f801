namespace Datadog.VisualStudio.Core.Views;

/// <summary>
/// The dialog that picks a service to link to the solution.
/// </summary>
public interface ILinkedServicesView : IView
{
    bool? ShowModal();

    void Close();
}
