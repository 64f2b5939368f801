/*
 * Keeps an in-memory store of code insights keyed by id and answers editor queries for the
 * insights that fall in a file's line span. GetCodeInsightsAsync pulls insights from the providers
 * that match a provider id, marks the dismissed ones, merges them into the store, drops that
 * provider's stale entries and then rebuilds a per-file index. GetCodeInsights reads that index.
 * Messenger messages clear the store on sign-out, on solution close and on service removal, start
 * background fetch jobs, and re-resolve target locations after a document is saved. Most changes
 * send CodeInsightsChangedMessage so listeners can query again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Providers;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Services;
using Humanizer;
using Humanizer.Localisation;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Managers.Impl {
    /// <summary>
    /// Handles the six message types declared below; each Receive overload runs when the Messenger
    /// delivers that message type.
    /// </summary>
    public class CodeInsightsManager : ObservableRecipient, ICodeInsightsManager,
        IRecipient<ServiceAddedMessage>, IRecipient<ServiceRemovedMessage>,
        IRecipient<DocumentSavedMessage>, IRecipient<SolutionChangedMessage>,
        IRecipient<UserSignInChangedMessage>, IRecipient<RefreshCodeInsightsMessage> {
        /// <summary>
        /// Maps a display group name to the property path used for grouping, for example "File" to
        /// "Attributes.Targets[0].FilePath", so grouping by file or service looks only at an
        /// insight's first target. Lookups use the default case-sensitive string comparer.
        /// </summary>
        private static readonly Dictionary<string, string> groupByOptions = new() {
            ["Kind"] = "Attributes.Kind",
            ["Priority"] = "Attributes.Priority",
            ["File"] = "Attributes.Targets[0].FilePath",
            ["Service"] = "Attributes.Targets[0].Service"
        };

        private readonly ILogger logger;
        private readonly IDispatcher dispatcher;
        private readonly IJobScheduler scheduler;
        private readonly ISessionContext session;
        private readonly ISymbolLocator symbolLocator;
        private readonly ISourceLocator sourceLocator;
        private readonly IDatadogClientFactory clientFactory;
        private readonly IEnumerable<ICodeInsightsProvider> providers;
        private readonly IDismissedInsightsService dismissedInsightsService;
        /// <summary>
        /// Concurrent because fetches and the Task.Run location updates can reach the store from
        /// threads other than the caller's.
        /// </summary>
        private readonly ConcurrentDictionary<string, CodeInsight> codeInsights = new();
        /// <summary>
        /// File path to the ids of insights with a target in that file. It is replaced whole and
        /// not trimmed when entries are cleared or removed, so readers check each id against
        /// codeInsights before use.
        /// </summary>
        private Dictionary<string, HashSet<string>> indexByFile = new();

        public CodeInsightsManager(
            ILogger logger,
            IDispatcher dispatcher,
            IJobScheduler scheduler,
            ISessionContext session,
            ISymbolLocator symbolLocator,
            ISourceLocator sourceLocator,
            IDatadogClientFactory clientFactory,
            IEnumerable<ICodeInsightsProvider> providers,
            IDismissedInsightsService dismissedInsightsService) {
            this.logger = logger;
            this.session = session;
            this.scheduler = scheduler;
            this.providers = providers;
            this.dispatcher = dispatcher;
            this.clientFactory = clientFactory;
            this.symbolLocator = symbolLocator;
            this.sourceLocator = sourceLocator;
            this.dismissedInsightsService = dismissedInsightsService;
            // Activating the ObservableRecipient registers this instance with the Messenger for
            // every IRecipient interface it implements; until then no Receive overload runs.
            IsActive = true;
        }

        public void Add(CodeInsight codeInsight) {
            // Last write wins: an existing entry is replaced by the new object, unlike the merge
            // in GetCodeInsightsAsync, which keeps the stored object.
            codeInsights.AddOrUpdate(codeInsight.Id, codeInsight, (_, _) => codeInsight);
            // The index is rebuilt so the new insight's located targets can be found by file.
            IndexCodeInsights();
            Messenger.Send(new CodeInsightsChangedMessage());
        }

        public bool IsLoading { get; private set; }

        public ICollection<CodeInsight> CodeInsights => codeInsights.Values;

        public IEnumerable<string> Groups => groupByOptions.Keys;

        /// <summary>
        /// Requires that no fetch is running, that a solution is open, that the user is signed in,
        /// that a timeframe is set and that the environment has a non-empty slug; a null
        /// Environment counts as missing.
        /// </summary>
        public bool CanGetCodeInsights => !IsLoading && session.IsSolutionOpen && session.IsSignedIn
                                                     && session.Timeframe != null
                                                     && !string.IsNullOrEmpty(session.Environment?.Slug);

        public async Task<CodeInsight> GetCodeInsightAsync(string codeInsightId) {
            // The client is disposed when the method ends, after the awaited call completes.
            using var client = clientFactory.CreateSecuredClient();
            return await client.GetCodeInsightAsync(codeInsightId);
        }

        public bool GetGroupByPropertyName(string group, out string propertyName) {
            return groupByOptions.TryGetValue(group, out propertyName);
        }

        public async Task GetCodeInsightsAsync(IReadOnlyCollection<string> services, Timeframe timeframe, string environment, CodeInsightsProviders providerId) {
            var sw = new Stopwatch();

            try {
                IsLoading = true;
                Messenger.Send<LoadingCodeInsightsMessage>();

                // If no provider has this id, nothing is fetched, but the loading message has
                // already been sent and IsLoading is still reset.
                foreach (var provider in providers.Where(p => p.ProviderId == providerId)) {
                    try {
                        sw.Restart();
                        // Dismissed ids are read again for each provider, so a dismissal made
                        // while an earlier provider was loading is still applied.
                        var dismissedInsights = await dismissedInsightsService.GetDismissedInsightsAsync();
                        var newInsights = await provider.GetCodeInsightsAsync(services, environment, timeframe);
                        // On a null or empty result, the provider's previously stored insights are
                        // kept, because the obsolete-removal step is skipped. The finally block
                        // still sends the changed message.
                        if (newInsights is null || newInsights.Count == 0) {
                            continue;
                        }

                        newInsights.ForEach(newInsight => {
                            newInsight.ProviderId = provider.ProviderId;
                            newInsight.IsDismissed = dismissedInsights.Contains(newInsight.Id);
                            // For an id already present, the stored object is kept and only its
                            // Attributes are swapped when they compare unequal. ProviderId and
                            // IsDismissed set on the new object reach the store only when the id
                            // is new.
                            codeInsights.AddOrUpdate(newInsight.Id, newInsight, (_, existingInsight) => {
                                if (existingInsight.Attributes != newInsight.Attributes) {
                                    existingInsight.Attributes = newInsight.Attributes;
                                }

                                return existingInsight;
                            });
                        });

                        // Example: if the store holds a, b and c from this provider and the new
                        // batch is b and d, then a and c are removed. Keys returns a snapshot, so
                        // removing entries inside the loop is allowed.
                        var obsolete = codeInsights.Keys.Except(newInsights.Select(i => i.Id))
                                                   .Where(id => codeInsights[id].ProviderId == provider.ProviderId);

                        foreach (var id in obsolete) {
                            codeInsights.TryRemove(id, out _);
                        }

                        IndexCodeInsights();

                        // Elapsed time is humanized with weeks as the largest unit.
                        logger.LogInformation("Found {count} {provider} code insights in {Elapsed}.",
                                              newInsights.Count, provider.Name,
                                              sw.Elapsed.Humanize(maxUnit: TimeUnit.Week));
                    }
                    catch (Exception ex) {
                        // A failure in one provider is logged and the loop moves on to the next
                        // matching provider.
                        logger.LogError(ex, "Failed to get {providerName} code insights.", provider.Name);
                    }
                    finally {
                        // The changed message goes out on the dispatcher after each provider,
                        // whether it succeeded, returned nothing or failed.
                        dispatcher.Invoke(() => {
                            Messenger.Send<CodeInsightsChangedMessage>();
                        });
                    }
                }
            }
            catch (Exception ex) {
                logger.LogError(ex, "Failed to get code insights.");
            }
            finally {
                sw.Stop();
                // Reset in finally, so CanGetCodeInsights can become true again even after an
                // unexpected error.
                IsLoading = false;
            }
        }

        public IReadOnlyCollection<CodeInsight> GetCodeInsights(
            string absoluteFilePath,
            int startLine,
            int endLine,
            CodeInsightVisibility visibility) {
            // An empty string is rejected in the same way as null.
            if (string.IsNullOrEmpty(absoluteFilePath)) {
                throw new ArgumentNullException(nameof(absoluteFilePath));
            }

            // A file with no indexed insights gets an empty list, not null.
            if (!indexByFile.TryGetValue(absoluteFilePath, out var insightIds)) {
                return new List<CodeInsight>();
            }

            // An insight is kept only if it is not dismissed, its Visibility includes every bit of
            // the requested flags, and at least one target's location lies in the given file and
            // line span. Results are ordered with the highest priority first.
            return insightIds
                   .Where(id => !string.IsNullOrEmpty(id) && codeInsights.ContainsKey(id))
                   .Select(id => codeInsights[id])
                   .Where(insight => !insight.IsDismissed
                                     && insight.Visibility.HasFlag(visibility)
                                     && insight.HasTargets
                                     && insight.Attributes.Targets.Any(t => t.Location?.IsInSpan(absoluteFilePath, startLine, endLine) ?? false))
                   .OrderByDescending(insight => insight.Attributes.Priority)
                   .ToList();
        }

        public async Task DismissAsync(CodeInsight insight) {
            if (insight is null) {
                throw new ArgumentNullException(nameof(insight));
            }

            // The dismissal is stored by the service; this method does not rebuild the index
            // itself.
            await dismissedInsightsService.DismissAsync(insight);
            Messenger.Send<CodeInsightsChangedMessage>();
        }

        public async Task RestoreAsync(CodeInsight insight) {
            if (insight is null) {
                throw new ArgumentNullException(nameof(insight));
            }

            await dismissedInsightsService.RestoreAsync(insight);
            Messenger.Send<CodeInsightsChangedMessage>();
        }

        public void Receive(SolutionChangedMessage message) {
            // Only a solution close clears the store; an open message is ignored.
            if (message.IsSolutionOpen) {
                return;
            }

            try {
                codeInsights.Clear();
                Messenger.Send<CodeInsightsChangedMessage>();
            }
            catch (Exception ex) {
                logger.LogError(ex, "Failed to handle solution changed event.");
            }
        }

        public void Receive(ServiceRemovedMessage message) {
            try {
                // Insights with no targets are kept. The matches are copied with ToList before
                // removal so the enumeration is not changed while the entries are removed.
                codeInsights.Values
                            .Where(i =>
                                       i.Attributes?.Targets?.Count > 0
                                       && i.Attributes.Targets.Any(target => target.Service == message.Service))
                            .ToList()
                            .ForEach(insight => { codeInsights.TryRemove(insight.Id, out _); });
                // The index is not rebuilt here; lookups skip removed ids through their
                // ContainsKey checks.
                Messenger.Send<CodeInsightsChangedMessage>();
            }
            catch (Exception ex) {
                logger.LogError(ex, "Failed to handle service removed message.");
            }
        }

        public void Receive(DocumentSavedMessage message) {
            // Fire-and-forget: the message handler returns at once, and the task catches and logs
            // its own errors.
            _ = Task.Run(() => UpdateDocumentTargetsAsync(message.FilePath));
        }

        public void Receive(UserSignInChangedMessage message) {
            // Only a sign-out clears the store; a sign-in is ignored.
            if (message.IsSignedIn) {
                return;
            }

            try {
                codeInsights.Clear();
                Messenger.Send<CodeInsightsChangedMessage>();
            }
            catch (Exception ex) {
                logger.LogError(ex, "Failed to handle user sign in changed message.");
            }
        }

        private async Task UpdateDocumentTargetsAsync(string filePath) {
            try {
                if (!indexByFile.TryGetValue(filePath, out var insightIds)) {
                    return;
                }

                // Collects the targets of non-dismissed insights that point into the saved file;
                // targets in other files of the same insight are left alone.
                var targets = insightIds.Where(codeInsights.ContainsKey)
                                        .Select(id => codeInsights[id])
                                        .Where(insight => !insight.IsDismissed && insight.HasLocations)
                                        .SelectMany(insight => insight.Attributes.Targets?.Where(target => target.Location.FilePath == filePath))
                                        .ToList();

                if (targets is null || targets.Count == 0) {
                    return;
                }

                foreach (var target in targets) {
                    try {
                        // A target with a member name is re-resolved through the symbol locator;
                        // one without a member name is resolved from its repository URL, commit,
                        // file path and line.
                        target.Location = string.IsNullOrEmpty(target.Member) ?
                                              await sourceLocator.GetLocationAsync(target.RepositoryURL, target.Commit, target.FilePath, target.Line) :
                                              await symbolLocator.GetLocationAsync(target.Member);

                        // A location equal to SourceLocation.NotFound turns off navigation for the
                        // target.
                        target.CanGoToTarget = target.Location != SourceLocation.NotFound;
                    }
                    catch (Exception ex) {
                        // Each target is caught separately, so one failed lookup does not stop the
                        // others. The index is not rebuilt here, so a moved target stays listed
                        // under its old path until the next rebuild.
                        logger.LogError(ex, "Failed to update target location.");
                    }
                }
            }
            catch (Exception ex) {
                logger.LogError(ex, "Failed to update document targets.");
            }
        }

        /// <summary>
        /// The whole index is rebuilt in a new map, which is then swapped in, so readers never see
        /// it half-filled. Only non-dismissed insights with located targets are indexed. An insight
        /// with targets in two files is listed under both, and the HashSet drops repeats within one
        /// file.
        /// </summary>
        private void IndexCodeInsights() {
            var entries = codeInsights.Values
                                      .Where(insight => !insight.IsDismissed && insight.HasTargets)
                                      .SelectMany(insight => insight.Attributes.Targets,
                                                  (insight, target) => new { insight, target })
                                      .Where(a => a.target.HasLocation)
                                      .Select(a => (a.insight.Id, a.target.Location.FilePath));

            var map = new Dictionary<string, HashSet<string>>();

            foreach (var (codeInsightId, filePath) in entries) {
                AddOrUpdateIndexByFile(map, codeInsightId, filePath);
            }

            indexByFile = map;
        }

        /// <summary>
        /// The first id seen for a path creates that path's set; later ids join it, and repeats are
        /// ignored by the HashSet.
        /// </summary>
        private void AddOrUpdateIndexByFile(Dictionary<string, HashSet<string>> map, string codeInsightId, string filePath) {
            if (map.TryGetValue(filePath, out var lookup)) {
                lookup.Add(codeInsightId);
            }
            else {
                map.Add(filePath, new HashSet<string> {
                    codeInsightId
                });
            }
        }

        public void Receive(RefreshCodeInsightsMessage message) {
            // Ignored until the scheduler is initialized and the user is signed in; the job is
            // started with no parameters.
            if (!scheduler.IsInitialized || !session.IsSignedIn) {
                return;
            }

            scheduler.TriggerJobInBackground<GetCodeInsightsJob>(null);
        }

        public void Receive(ServiceAddedMessage message) {
            if (!scheduler.IsInitialized || !session.IsSignedIn) {
                return;
            }

            // The added service's name is handed to the job under the "service" key.
            scheduler.TriggerJobInBackground<GetCodeInsightsJob>(
                new Dictionary<string, object> {
                    ["service"] = message.Service
                });
        }
    }
}
