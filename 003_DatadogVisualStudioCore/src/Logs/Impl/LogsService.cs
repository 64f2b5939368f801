using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models.Logs;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Logs.Impl;

/// <summary>
/// Collects log statements reported from the editor and waits until no new one arrives for a short
/// delay. It then fetches matching log clusters for the session's timeframe, environment and
/// services, and scores each statement against those clusters.
/// </summary>
public class LogsService : ILogsService, IDisposable
{
    /// <summary>
    /// A single wildcard entry, so the request is not limited to one named index.
    /// </summary>
    private static readonly string[] _indexes = new[] { "*" };

    /// <summary>
    /// The maximum number of sample messages returned per cluster. The minimum for this value is 1. The maximum is 50.
    /// </summary>
    private const int MaxSampleLimit = 1;

    /// <summary>
    /// The maximum amount of time buckets that we want our timespan to be handled potentially returned by our api. If our timespan is larger than this limit, the time buckets will be proportionally scaled in order to fit withing this limit.
    /// </summary>
    private const int MaxTimeBuckets = 10;

    /// <summary>
    /// Controls the maximum amount of events to scan to deduce the clusters, with 10,000 being the current maximum allowed value.
    /// </summary>
    private const int MaxEventLimit = 10000;

    /// <summary>
    /// Time to wait after detecting the last log line.
    /// </summary>
    private static readonly TimeSpan _delay = TimeSpan.FromSeconds(1);
    /// <summary>
    /// A set, so a statement reported again is not added twice and does not restart the wait. This
    /// relies on LogLineInfo equality.
    /// </summary>
    private readonly HashSet<LogLineInfo> collectedLogLines = new();
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly IDatadogClientFactory clientFactory;
    private Timer _timer;
    private bool enabled;
    private LogsData logsData;
    private CancellationTokenSource _timerCancellationTokenSource;
    private DateTime _lastLogLineDetectedTime = DateTime.Now;
    private const string ServiceTag = "service";
    private const string LogLevelTag = "status";
    private const string LoggerNameTag = "custom.logger.name";

    public LogsService(ILogger logger, ISessionContext session, IUserSettings userSettings, IDatadogClientFactory clientFactory)
    {
        this.logger = logger;
        this.session = session;
        this.clientFactory = clientFactory;
        // Initial value only; UserSettingsSavedMessage updates it later.
        enabled = userSettings.ShowLogsNavigation;

        RegisterEvents();
    }

    // expose this so consumers know when the service is enabled/disabled
    public bool IsEnabled => enabled;

    public void CollectLogLineInfo(LogLineInfo logLine)
    {
        // Lines without a message format never enter the set, so later code can read MessageFormat
        // from set entries.
        if (!enabled || logLine.MessageFormat == null)
        {
            return;
        }

        // Add returns false for a duplicate, which leaves the pending fetch on its current
        // schedule. The set is locked because the timer thread reads it while building the query.
        bool added;
        lock (collectedLogLines)
        {
            added = collectedLogLines.Add(logLine);
        }

        if (added)
        {
            _lastLogLineDetectedTime = DateTime.Now;

            ResetTimer();
        }
    }

    /// <summary>
    /// Returns true only when at least one cluster scores above zero. Otherwise the out value is
    /// null.
    /// </summary>
    public bool FindCorrespondingClusterTemplates(LogLineInfo logLineInfo, out SimilarClusters similarClusters)
    {
        // Nothing is fetched yet, or the fetch returned no clusters.
        if (logLineInfo?.MessageFormat == null || logsData == null || logsData.Clusters == null || logsData.Clusters.Count == 0)
        {
            similarClusters = null;
            return false;
        }

        var clusters = new List<Cluster>();
        foreach (var cluster in logsData.Clusters)
        {
            // let's make sure the tags of the message and the cluster match before we consider them a potential match >
            // we can eliminate a large number of exceptions being processed by the algorithm by just doing this check.
            if (logLineInfo.LogLevel != null && cluster.Tags.ContainsKey(LogLevelTag) && cluster.Tags[LogLevelTag] != logLineInfo.LogLevel)
            {
                continue;
            }

            if (logLineInfo.LoggerName != null && cluster.Tags.ContainsKey(LoggerNameTag) && cluster.Tags[LoggerNameTag] != logLineInfo.LoggerName)
            {
                continue;
            }

            // The same message format is tokenized again for every cluster that passes the tag
            // checks.
            var tokens = LogTokenizer.Tokenize(logLineInfo.MessageFormat);

            var messageTokens = new LogMessageTokens(tokens);

            var templateTokens = LogTokenizer.Tokenize(LogPatternUtil.ParseLogPattern(cluster.Template));

            var clusterTemplateTokens = new ClusterTemplateTokens(templateTokens);

            var score = LogStatementSimilarity.ComputeSimilarityScore(messageTokens, clusterTemplateTokens);

            // Zero is the value the scorer returns for a rejected pair.
            if (score > 0)
            {
                clusters.Add(cluster);
            }
        }

        if (clusters.Count == 0)
        {
            similarClusters = null;
            return false;
        }

        // The match count uses event totals from the whole response, not from the clusters kept
        // here.
        similarClusters = new SimilarClusters(clusters, ClusterUtils.ClusterMatchCount(logsData.NumEvents, logsData.NumClusteredEvents), logsData.Timeframe);

        return true;
    }

    public void Dispose()
    {
        try
        {
            // Disabled first, so CollectLogLineInfo ignores lines reported during teardown.
            enabled = false;

            // Unregistered before the state is cleared, so a late message cannot call ClearCache
            // during disposal.
            UnregisterEvents();

            if (_timerCancellationTokenSource != null)
            {
                _timerCancellationTokenSource.Cancel();
                _timerCancellationTokenSource.Dispose();
                _timerCancellationTokenSource = null;
            }

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            if (logsData != null)
            {
                logsData?.Dispose();
                logsData = null;
            }

            collectedLogLines.Clear();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An exception occurred while disposing logs augmentation service.");
        }
    }

    /// <summary>
    /// Resets the timer to wait for more log lines.
    /// </summary>
    private void ResetTimer()
    {
        // Cancels any pending wait or fetch and installs a fresh token source before the timer is
        // rescheduled.
        CancelTimer();

        if (_timer == null)
        {
            // One-shot timer: it fires once after _delay and has no period.
            _timer = new Timer(OnCollectionUpdateDelay, null, _delay, Timeout.InfiniteTimeSpan);
        }
        else
        {
            _timer.Change(_delay, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>
    /// Called when the timeframe or environment changes, or on sign-in. Old clusters no longer
    /// apply, so collected lines must be reported again before the next fetch.
    /// </summary>
    private void ClearCache()
    {
        CancelTimer();
        logsData = null;
        lock (collectedLogLines)
        {
            collectedLogLines.Clear();
        }

        _lastLogLineDetectedTime = DateTime.Now;
    }

    private void CancelTimer()
    {
        if (_timerCancellationTokenSource != null)
        {
            _timerCancellationTokenSource.Cancel();
            _timerCancellationTokenSource.Dispose();
        }

        // Always replaced, so the next callback reads a token that has not been cancelled.
        _timerCancellationTokenSource = new();
    }

    /// <summary>
    /// The timer fires _delay after the last new line, and this method waits _delay again. With 1s
    /// each, a fetch starts about 2s after the last new statement. A new line during that time
    /// cancels the token.
    /// </summary>
    private async void OnCollectionUpdateDelay(object state)
    {
        try
        {
            await Task.Delay(_delay, _timerCancellationTokenSource.Token);

            // if the elapsed time since the last log line detected is bigger than the delay it means no new log line was detected, let's get the log clusters.
            if (DateTime.Now - _lastLogLineDetectedTime >= _delay)
            {
                await GetLogClustersAsync(_timerCancellationTokenSource.Token);
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (ObjectDisposedException)
        {
            // A new line or a cache clear disposed this wait's token source; the wait it scheduled takes over.
        }
    }

    private async Task GetLogClustersAsync(CancellationToken token)
    {
        try
        {
            // Nothing to query, cancelled, or signed out. The previous logsData is kept.
            if (collectedLogLines.Count == 0 || token.IsCancellationRequested || !session.IsSignedIn)
            {
                return;
            }

            logger.LogTrace("Gettings log clusters...");

            // One entry per collected line. CollectLogLineInfo never adds a line whose
            // MessageFormat is null.
            List<List<string>> msgFormats;
            lock (collectedLogLines)
            {
                msgFormats = collectedLogLines.Select(logLine => logLine.MessageFormat?.TextFragments().ToList()).ToList();
            }

            if (msgFormats.Count == 0)
            {
                return;
            }

            var query = LogsQueryBuilder.Build(msgFormats, session.Environment?.Slug, session.Services);

            var request = new LogClustersRequest
            {
                Search = query,
                From = session.Timeframe.Start,
                To = session.Timeframe.End,
                SampleLimit = MaxSampleLimit,
                Indexes = _indexes,
                EventLimit = MaxEventLimit,
                NumTimeBuckets = MaxTimeBuckets,
                ComputeGrokParser = false,
                IncludeWildcardSummaries = false,
                IgnoreDocumentsWithEmptyText = true, // This will cause the Infrastructure filter to remove templateless log entries.
                ClusteringFieldPaths = new List<string>() { ServiceTag, LogLevelTag, LoggerNameTag }
            };

            // The client is disposed when the method returns.
            using var client = clientFactory.CreateSecuredClient();

            var resp = await client.GetLogsAsync(request, token);

            // An empty response leaves the earlier clusters in place.
            if (resp == null || resp.Result == null)
            {
                return;
            }

            logsData = new LogsData()
            {
                Timeframe = session.Timeframe,
                Clusters = resp.Result.Clusters,
                NumEvents = resp.Result.NumEvents,
                EventLimit = resp.Result.EventLimit,
                SampleLimit = resp.Result.SampleLimit,
                NumClusteredEvents = resp.Result.NumClusteredEvents
            };

            logger.LogTrace("found {count} log clusters.", logsData.Clusters?.Count ?? 0);

            // Tells listeners that cluster data changed so they can query matches again.
            WeakReferenceMessenger.Default.Send<TagsChangedMessage>();
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (HttpRequestException ex) when (ex.InnerException is TaskCanceledException)
        {
            logger.LogError("Failed to get log clusters, the request was canceled or timed out.");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to get log clusters.");
        }
    }

    private void RegisterEvents()
    {
        WeakReferenceMessenger.Default.Register<TimeframeChangedMessage>(this, (_, _) => ClearCache());
        WeakReferenceMessenger.Default.Register<EnvironmentChangedMessage>(this, (_, _) => ClearCache());
        // Missing settings turn the service off.
        WeakReferenceMessenger.Default.Register<UserSettingsSavedMessage>(this, (_, msg) => enabled = msg.UserSettings?.ShowLogsNavigation ?? false);
        WeakReferenceMessenger.Default.Register<UserSignInMessage>(this, (_, msg) =>
        {
            // Only signing in clears the cache. After sign-out, fetches stop at the IsSignedIn
            // check.
            if (msg.IsSignedIn)
            {
                ClearCache();
            }
        });
    }

    private void UnregisterEvents()
    {
        WeakReferenceMessenger.Default.Unregister<TimeframeChangedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<EnvironmentChangedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<UserSettingsSavedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<UserSignInMessage>(this);
    }
}
