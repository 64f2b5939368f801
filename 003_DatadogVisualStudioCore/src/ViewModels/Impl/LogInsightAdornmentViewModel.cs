/*
 * View model for one log-message adornment: Update takes the log line from a matching tag, and the
 * generated NavigateCommand turns that line into a Datadog logs query. The query combines the line
 * with the session's environment, services and timeframe. State is read when the command runs, so
 * a later Update changes what the next click opens.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Datadog.VisualStudio.Core.Logs.Impl;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;

using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class LogInsightAdornmentViewModel : ObservableObject, IAdornmentViewModel
{
    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly ISessionContext session;
    private readonly ITelemetryClient telemetry;

    public LogInsightAdornmentViewModel(ILogger logger, INavigator navigator, ISessionContext session, ITelemetryClient telemetry)
    {
        this.logger = logger;
        this.navigator = navigator;
        this.session = session;
        this.telemetry = telemetry;
    }

    /// <summary>
    /// Replaced in place when the tagger updates a cached adornment, so it notifies.
    /// </summary>
    [ObservableProperty]
    private LogLineInfo logLine;

    /// <summary>
    /// Returns true only for a log-message tag; any other tag leaves LogLine untouched, so the
    /// caller can tell whether this view model accepted it.
    /// </summary>
    public bool Update(IAdornmentTag tag)
    {
        if (tag is ILogMessageAdornmentTag logMessageTag)
        {
            LogLine = logMessageTag.LogLine;
            return true;
        }

        return false;
    }

    [RelayCommand]
    private void Navigate()
    {
        try
        {
            // Before any tag has been applied there is no line to query, so the click does nothing
            // and records no telemetry.
            if (LogLine == null)
            {
                return;
            }

            // The environment is optional: when none is set, a null slug is passed on to the
            // builder.
            var queryString = LogsQueryBuilder.Build(session.Environment?.Slug, session.Services, LogLine.LogLevel, LogLine.MessageFormat, LogLine.LoggerName, session.Timeframe);
            navigator.TryNavigateToDatadog("logs?" + queryString);

            // Recorded only after navigation was attempted; if building the query throws, no click
            // event is sent.
            telemetry.AddAction("ViewLogs", "Editor", TelemetryActionType.Click, null);
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, so a failed click never propagates out of the
            // command.
            logger.LogError(e, "Failed to navigate to logs explorer.");
        }
    }
}
