/*
 * Holds command names as dotted strings; most carry the Datadog prefix, while GoTo and OpenFolder
 * use the Edit and File prefixes.
 */
namespace Datadog.VisualStudio.Core;

public static class VisualStudioCommands
{
    public const string GoTo = "Edit.GoTo";
    public const string AddService = "Datadog.AddService";
    public const string RemoveService = "Datadog.RemoveService";
    public const string Options = "Datadog.Options";
    public const string CodeInsightsToolWindow = "Datadog.CodeInsightsToolWindow";

    /// <summary>
    /// These four cover initializing the job scheduler and static analyzer, first-time installation
    /// and command line options.
    /// </summary>
    public const string InitializeJobScheduler = "Datadog.InitializeJobScheduler";
    public const string InitializeStaticAnalyzer = "Datadog.InitializeStaticAnalyzer";
    public const string FirstTimeInstallation = "Datadog.FirstTimeInstallation";
    public const string CommandLineOptions = "Datadog.CommandLineOptions";
    public const string OpenFolder = "File.OpenFolder";
}
