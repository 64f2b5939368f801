/*
 * View model for a log-patterns adornment: Update stores the similar clusters from a matching tag,
 * and two generated commands act on them. PopupCommand fills each cluster's display volume and
 * flags the popup visible. NavigateCommand opens a pattern search in Datadog. Both read
 * SimilarClusters at click time, so they depend on Update having run first.
 */
using System;
using System.Collections.Generic;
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

public partial class LogPatternsAdornmentViewModel : ObservableObject, IAdornmentViewModel
{
    /// <summary>
    /// Popup only ever sets this to true, and only when there are clusters to show.
    /// </summary>
    [ObservableProperty]
    private bool isPopupVisible;

    private readonly ILogger logger;
    private readonly INavigator navigator;
    private readonly ITelemetryClient telemetry;

    public LogPatternsAdornmentViewModel(ILogger logger, INavigator navigator, ITelemetryClient telemetry)
    {
        this.logger = logger;
        this.navigator = navigator;
        this.telemetry = telemetry;
    }

    public string Volume { get; set; }

    /// <summary>
    /// Replaced in place when the tagger fetches the clusters again, so it notifies, and Clusters with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Clusters))]
    private SimilarClusters similarClusters;

    /// <summary>
    /// Returns true only for a log-line tag; other tags leave SimilarClusters as it was.
    /// </summary>
    public bool Update(IAdornmentTag tag)
    {
        if (tag is ILogLineAdornmentTag logLineTag)
        {
            SimilarClusters = logLineTag.SimilarClusters;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null until a tag has been applied, or when that tag carried no clusters.
    /// </summary>
    public IReadOnlyCollection<Cluster> Clusters => SimilarClusters?.Clusters;

    [RelayCommand]
    private void Popup()
    {
        try
        {
            // Telemetry is sent before the empty check, so a click counts even when nothing is
            // shown.
            telemetry.AddAction("ViewLogPatterns", "Editor", TelemetryActionType.Click, null);

            if (Clusters == null || Clusters.Count == 0)
            {
                return;
            }

            // Display volumes are recomputed on every opening from the current SimilarClusters, so
            // they follow clusters swapped in by the latest Update.
            foreach (var cluster in Clusters)
            {
                cluster.Volume = SimilarClusters.GetVolumeDisplayString(cluster);
            }

            IsPopupVisible = true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to show log patterns.");
        }
    }

    [RelayCommand]
    private void Navigate(string searchQueryString)
    {
        try
        {
            telemetry.AddAction("OpenLogPattern", "Editor", TelemetryActionType.Click, null);

            // The search string comes from the clicked pattern, and the timeframe comes from the
            // currently stored clusters.
            var queryString = LogsQueryBuilder.BuildQueryString(searchQueryString, SimilarClusters.Timeframe, "pattern");
            navigator.TryNavigateToDatadog("logs?" + queryString);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to open log pattern.");
        }
    }
}
