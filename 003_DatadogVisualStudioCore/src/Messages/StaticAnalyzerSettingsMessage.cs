/*
 * Reports static analyzer changes; the setters are internal, so other assemblies can only read
 * these flags.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class StaticAnalyzerSettingsMessage
{
    public bool EnabledChanged { get; internal set; }

    public bool SettingsChanged { get; internal set; }

    public bool StaticAnalysisEnabled { get; internal set; }
}
