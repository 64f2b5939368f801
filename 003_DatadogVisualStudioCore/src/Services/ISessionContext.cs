using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Services;

/// <summary>
/// The state of the running session: the account signed in to, the solution, and the environment,
/// timeframe, services and filters the user chose.
/// </summary>
public interface ISessionContext
{
    bool IsSignedIn { get; }

    bool IsSolutionOpen { get; }

    bool IsInitializing { get; }

    bool IsShuttingDown { get; }

    bool IsDirty { get; set; }

    Account Account { get; set; }

    HostEnvironment Environment { get; set; }

    string EnvironmentSlug { get; }

    Timeframe Timeframe { get; set; }

    string ActiveDocument { get; set; }

    List<string> Services { get; set; }

    CodeInsightScope CodeInsightsScope { get; set; }

    CodeInsightsExclusionList CodeInsightsExclusionList { get; set; }

    string CodeInsightsGroupBy { get; set; }
}
