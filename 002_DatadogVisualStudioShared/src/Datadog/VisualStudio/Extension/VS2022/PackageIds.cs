/*
 * Integer IDs for the package's commands, menus, groups and toolbars, laid out in hex ranges by
 * feature. Every command set in PackageGuids names the one package GUID, so each value here must
 * be unique across the whole class. A repeated value would make two entries share one command
 * identity.
 */
namespace Datadog.VisualStudio.Extension.VS2022;

internal sealed class PackageIds
{
    // Extension Options
    public const int MainToolWindowCommand = 0x0100;
    public const int AddCodeInsightCommand = 0x0101;
    public const int InitializeJobSchedulerCommand = 0x0102;
    public const int FirstTimeInstallationCommand = 0x0103;
    public const int ResetSettingsCommand = 0x0104;
    public const int CommandLineOptionsCommand = 0x0105;
    /// <summary>
    /// The tool window commands take 0x0110 and 0x0111, just after the extension options run of
    /// 0x0100 to 0x0105.
    /// </summary>
    public const int CodeInsightsToolWindowCommand = 0x0110;
    public const int ContinuousProfilerToolWindowCommand = 0x0111;

    public const int OptionsCommand = 0x0200;

    public const int InitializeStaticAnalyzerCommand = 0x0210;

    public const int CheckForUpdatesCommand = 0x0220;

    // NuGet
    public const int AddServiceCommand = 0x0300;
    /// <summary>
    /// RemoveServiceCommand has its own range at 0x0400, apart from AddServiceCommand at 0x0300.
    /// </summary>
    public const int RemoveServiceCommand = 0x0400;

    public const int OpenFileCommand = 0x0500;
    public const int OpenCodeInsightCommand = 0x0510;

    // Code Insights
    public const int GetCodeInsightsCommand = 0x0700;
    public const int ExpandInsightsCommand = 0x0710;
    public const int CollapseInsightsCommand = 0x0720;

    // toolbar
    public const int Toolbar = 0x1000;
    /// <summary>
    /// Groups sit in 0x10 steps after their parent toolbar, so toolbar 0x1000 is followed by groups
    /// 0x1010 and 0x1020.
    /// </summary>
    public const int ToolbarGroup1 = 0x1010;
    public const int ToolbarGroup2 = 0x1020;

    // menu
    public const int DatadogMenu = 0x1100;
    public const int DatadogMenuGroup = 0x1110;

    // static analysis menu
    public const int DatadogStaticAnalysisMenu = 0x1200;
    public const int DatadogStaticAnalysisMenuGroup = 0x1210;
    public const int ScanSolutionCommand = 0x1220;

    /// <summary>
    /// Continues the static analysis range after ScanSolutionCommand at 0x1220.
    /// </summary>
    public const int SuppressActiveIssuesCommand = 0x1230;

    // datadog toolbar
    public const int DatadogToolbar = 0x1500;
    public const int DatadogToolbarGroup = 0x1510;
    public const int SetEnvironmentsCommand = 0x1520;
    /// <summary>
    /// Each Get ID here is 0x10 above its Set partner, so 0x1520 pairs with 0x1530 and 0x1540 with
    /// 0x1550.
    /// </summary>
    public const int GetEnvironmentsCommand = 0x1530;
    public const int SetTimeframeCommand = 0x1540;
    public const int GetTimeframeCommand = 0x1550;

    /// <summary>
    /// The group-by pair opens the 0x16xx range but follows the same 0x10 spacing between Set and
    /// Get.
    /// </summary>
    public const int SetGroupByCommand = 0x1600;
    public const int GetGroupByCommand = 0x1610;

    // insights toolbar
    public const int InsightsToolbar = 0x1700;
    public const int InsightsToolbarGroup1 = 0x1710;
    public const int InsightsToolbarGroup2 = 0x1720;
    public const int InsightsToolbarGroup3 = 0x1730;
    public const int InsightsToolbarGroup4 = 0x1740;

    // Insights menu
    public const int InsightsMenu = 0x1800;

    // Filters menu
    public const int InsightsFilterGroup = 0x1811;
    /// <summary>
    /// These two groups take 0x1811 and 0x1812, just above InsightsMenu at 0x1800, which keeps them
    /// clear of the kind filter menu at 0x1820.
    /// </summary>
    public const int InsightsViewGroup = 0x1812;

    // Kind filter
    public const int KindFilterMenu = 0x1820;
    public const int KindFilterGroup = 0x1830;

    // Priority filter
    public const int PriorityFilterMenu = 0x1840;
    public const int PriorityFilterGroup = 0x1850;

    // Show filters
    public const int ShowDismissedInsightsCommand = 0x1900;

    /// <summary>
    /// Filter commands are split by their third hex digit: 0x191x for kind, 0x192x for category and
    /// 0x193x for priority.
    /// </summary>
    public const int ShowErrorTrackingInsightsCommand = 0x1910;
    public const int ShowFlakyTestInsightsCommand = 0x1911;
    public const int ShowVulnerabilityInsightsCommand = 0x1913;
    public const int ShowCodeVulnerabilityInsightsCommand = 0x1914;
    public const int ShowLibraryVulnerabilityInsightsCommand = 0x1915;

    public const int ShowPerformanceInsightsCommand = 0x1920;
    public const int ShowReliabilityInsightsCommand = 0x1921;
    public const int ShowSecurityInsightsCommand = 0x1922;

    public const int ShowHighPriorityInsightsCommand = 0x1930;
    public const int ShowMediumPriorityInsightsCommand = 0x1931;
    public const int ShowLowPriorityInsightsCommand = 0x1932;

    // Scope context menu
    public const int SetScopeCommand = 0x1940;
    /// <summary>
    /// Unlike the toolbar pairs, the scope Get ID is only 1 above its Set ID, 0x1940 to 0x1941.
    /// </summary>
    public const int GetScopeCommand = 0x1941;
}
