/*
 * Loads its data asynchronously, and navigates to the selected top function.
 */
namespace Datadog.VisualStudio.Core.ViewModels;

public interface IContinuousProfilerViewModel
{
    Task InitializeAsync();

    void GoToSelectedTopFunction();
}
