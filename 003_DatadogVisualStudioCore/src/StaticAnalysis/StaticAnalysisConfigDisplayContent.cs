namespace Datadog.VisualStudio.Core.StaticAnalysis;

/// <summary>
/// The static-analysis configuration of the active repository, as shown to the user.
/// </summary>
public class StaticAnalysisConfigDisplayContent
{
    public string EffectiveYaml { get; set; }

    public string LocalYaml { get; set; }

    public string RemoteYaml { get; set; }

    public string RepositoryUrl { get; set; }

    public string LocalConfigFilePath { get; set; }

    public string WebAppUrl { get; set; }
}
