/*
 * Locates the static analysis configuration file, names one to create, and describes its content.
 */
namespace Datadog.VisualStudio.Core.StaticAnalysis;

public interface IStaticAnalysisConfigProvider
{
    Task<string> CreateConfigurationFileNameAsync();

    Task<string> GetConfigurationFileNameAsync();

    Task<StaticAnalysisConfigDisplayContent> GetConfigDisplayContentAsync();
}
