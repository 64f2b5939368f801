namespace Datadog.VisualStudio.Core.Resources;

using System.Globalization;
using System.Resources;

/// <summary>
/// The strings of Strings.resx.
/// </summary>
public class Strings
{
    private static ResourceManager resourceManager;

    public static ResourceManager ResourceManager =>
        resourceManager ??= new ResourceManager("Datadog.VisualStudio.Core.Resources.Strings", typeof(Strings).Assembly);

    public static CultureInfo Culture { get; set; }

    public static string CodeInsightMapper_TryMapAsync_ErrorMessage => ResourceManager.GetString(nameof(CodeInsightMapper_TryMapAsync_ErrorMessage), Culture);

    public static string InsightsToolWindowTitle => ResourceManager.GetString(nameof(InsightsToolWindowTitle), Culture);

    public static string ProfilingToolWindowTitle => ResourceManager.GetString(nameof(ProfilingToolWindowTitle), Culture);
}
