/*
 * Exposes one asynchronous call that loads the static analysis configuration.
 */
namespace Datadog.VisualStudio.Core.ViewModels;

public interface IStaticAnalysisConfigViewModel
{
    Task LoadConfigurationAsync();
}
