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
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;
using Humanizer;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.CodeInsights.Impl
{
    /// <summary>
    /// Represents the business logic for code insights.
    /// </summary>
    public class CodeInsightsManager : ObservableRecipient,
                                       ICodeInsightsManager,
                                       ICodeInsightsManagerEvents,
                                       IRecipient<SolutionChangedMessage>,
                                       IRecipient<UserSignInMessage>,
                                       IRecipient<ServiceAddedMessage>,
                                       IRecipient<ServiceRemovedMessage>,
                                       IRecipient<RefreshCodeInsightsMessage>
    {
        private readonly ILogger logger;
        private readonly IDispatcher dispatcher;
        private readonly IJobScheduler scheduler;
        private readonly ISessionContext session;
        private readonly ICodeInsightsMapper codeInsightsMapper;
        private readonly ICodeInsightsProvider codeInsightsProvider;
        private readonly IDismissedInsightsService dismissedInsightsService;

        // Caches the code insights keyed by their ID
        private readonly ConcurrentDictionary<string, CodeInsight> _codeInsightsCache = new ConcurrentDictionary<string, CodeInsight>();

        // Contains the index of relevant code insights, keyed by their source file and pointing to their ID in the main cache
        private Dictionary<string, HashSet<string>> _codeInsightsIndex;

        public CodeInsightsManager(
            ILogger logger,
            IDispatcher dispatcher,
            IJobScheduler scheduler,
            ISessionContext session,
            ICodeInsightsMapper codeInsightsMapper,
            ICodeInsightsProvider codeInsightsProvider,
            IDismissedInsightsService dismissedInsightsService)
        {
            this.logger = logger;
            this.dispatcher = dispatcher;
            this.session = session;
            this.scheduler = scheduler;
            this.codeInsightsMapper = codeInsightsMapper;
            this.codeInsightsProvider = codeInsightsProvider;
            this.dismissedInsightsService = dismissedInsightsService;

            // Required to happen before we can register for messages and property changes
            IsActive = true;
        }

        /// <inheritdoc />
        public bool IsLoading { get; private set; }

        /// <inheritdoc />
        public ICollection<CodeInsight> CodeInsights => _codeInsightsCache.Values;

        /// <inheritdoc />
        public bool CanGetCodeInsights => !IsLoading &&
                                          session.IsSolutionOpen &&
                                          session.IsSignedIn &&
                                          session.Timeframe != null &&
                                          session.Environment != null;

        /// <inheritdoc />
        public IReadOnlyCollection<CodeInsight> GetCodeInsights(string filePath, int startLine, int endLine, CodeInsightVisibility visibility)
        {
            // Returns empty before the first index is built and for files that have no indexed
            // insights.
            if (string.IsNullOrEmpty(filePath) ||
                startLine < 0 ||
                endLine < 0 ||
                _codeInsightsIndex == null ||
                !_codeInsightsIndex.TryGetValue(filePath, out HashSet<string> affectedInsights))
            {
                // Not found
                return Array.Empty<CodeInsight>();
            }

            List<CodeInsight> filteredInsights = new List<CodeInsight>();

            foreach (string id in affectedInsights)
            {
                // There should always be a match, since we're using the index here, but let's be
                // super defensive
                if (_codeInsightsCache.TryGetValue(id, out CodeInsight codeInsight) &&
                    !codeInsight.IsDismissed &&
                    codeInsight.Visibility.HasFlag(visibility) &&
                    codeInsight.HasTargets)
                {
                    // We need to consider all targets, because some may not have a location, e.g. service map is always considered a location
                    foreach (CodeInsightTarget target in codeInsight.Attributes.Targets)
                    {
                        // An insight is added at most once, on the first target inside the span,
                        // even when several of its targets fall in the range.
                        if (target.HasLocation && target.Location.IsInSpan(filePath, startLine, endLine))
                        {
                            filteredInsights.Add(codeInsight);
                            break;
                        }
                    }
                }
            }

            List<CodeInsight> list = new List<CodeInsight>();

            // Order the code insights, so that the most relevant code insight appears first vertically
            list.AddRange(filteredInsights.OrderByDescending(codeInsight => codeInsight.Attributes.Priority));

            return list.AsReadOnly();
        }

        /// <inheritdoc />
        public Task<CodeInsight> GetCodeInsightAsync(string codeInsightId)
        {
            Ensure.NotEmpty(codeInsightId, nameof(GetCodeInsightAsync));

            return codeInsightsProvider.GetCodeInsightAsync(codeInsightId);
        }

        /// <inheritdoc />
        public void AddCodeInsight(CodeInsight codeInsight)
        {
            // Replaces any cached insight with the same ID outright, unlike the bulk refreshes
            // that merge into the existing instance.
            _codeInsightsCache.AddOrUpdate(key: codeInsight.Id,
                                           addValue: codeInsight,
                                           updateValueFactory: (_, _) => codeInsight);
            IndexCodeInsights();

            Messenger.Send<CodeInsightsChangedMessage>();
        }

        /// <inheritdoc />
        public async Task UpdateCacheAsync(HostEnvironment environment, Timeframe timeframe, IReadOnlyCollection<string> services)
        {
            Ensure.NotNull(timeframe, nameof(UpdateCacheAsync));
            Ensure.NotNull(environment, nameof(UpdateCacheAsync));
            Ensure.NotEmpty(environment.Slug, nameof(UpdateCacheAsync));

            try
            {
                IsLoading = true;
                Messenger.Send<LoadingCodeInsightsMessage>();

                // Remove any outdated code insights to free up memory
                this.logger.LogInformation("Getting code insights...");
                this.logger.LogInformation("Environment: '{env}', Timeframe: '{timeframe}', From: '{from}', To: '{to}'.",
                                           session.Environment?.Slug,
                                           session.Timeframe?.Token,
                                           session.Timeframe?.Start.ToLocalTime(),
                                           session.Timeframe?.End.ToLocalTime());

                // Outdated entries are pruned against the session's timeframe and environment, not
                // the arguments passed in, so the two can differ if the session changes while a
                // call is in flight.
                RemoveOutdatedCodeInsights(session.Timeframe, session.Environment);

                Stopwatch sw = Stopwatch.StartNew();
                IReadOnlyCollection<CodeInsight> newCodeInsights = await codeInsightsProvider.GetCodeInsightsAsync(environment, timeframe, services);

                if (newCodeInsights == null || newCodeInsights.Count == 0)
                {
                    this.logger.LogInformation("No code insights found.");
                }
                else
                {
                    this.logger.LogInformation("Found {count} code insights in {elapsed}.", newCodeInsights.Count, sw.Elapsed.Humanize());

                    HashSet<string> dismissedCodeInsights = await dismissedInsightsService.GetDismissedCodeInsightsAsync();

                    foreach (CodeInsight codeInsight in newCodeInsights)
                    {
                        codeInsight.IsDismissed = dismissedCodeInsights.Contains(codeInsight.Id);
                        codeInsight.Attributes.EnvironmentSlug = environment.Slug;

                        // NOTE: do not use the CodeInsights setter to avoid triggering change events, since these are big collections
                        _codeInsightsCache.AddOrUpdate(key: codeInsight.Id,
                                                       addValue: codeInsight,

                                                       // Keep the initialization status of the existing code insights
                                                       updateValueFactory: (_, existingCodeInsight) =>
                                                       {
                                                           // An insight that is selected or still initializing
                                                           // keeps its current attributes; replacing them would
                                                           // show the selected insight's spinner again, or restart
                                                           // the work on an object another caller is filling in.
                                                           if (!existingCodeInsight.IsSelected &&
                                                               !existingCodeInsight.Initializing)
                                                           {
                                                               existingCodeInsight.Attributes = codeInsight.Attributes;
                                                               // Clearing Initialized marks the merged insight for
                                                               // reloading, since its attributes were replaced by
                                                               // the freshly fetched ones.
                                                               existingCodeInsight.Initialized = false;
                                                           }

                                                           // The cached instance is kept, not the new one, so
                                                           // views bound to it keep their reference and see the
                                                           // new attributes.
                                                           return existingCodeInsight;
                                                       });
                    }
                }

                // Reindexing runs even when nothing was found, so an index built for a previous
                // solution or environment is replaced by one from the pruned cache.
                IndexCodeInsights();

                // Trigger CodeInsightsChangedMessage with a null file path to force the UI to update
                Messenger.Send<CodeInsightsChangedMessage>();
            }
            finally
            {
                // Reset in finally so a failing fetch does not leave CanGetCodeInsights false for
                // good.
                IsLoading = false;
            }
        }

        /// <inheritdoc />
        public async Task UpdateCacheAsync(string filePath, HostEnvironment environment, Timeframe timeframe, IReadOnlyCollection<string> services)
        {
            Ensure.NotEmpty(filePath, nameof(UpdateCacheAsync));
            Ensure.NotNull(timeframe, nameof(UpdateCacheAsync));
            Ensure.NotNull(environment, nameof(UpdateCacheAsync));
            Ensure.NotEmpty(environment.Slug, nameof(UpdateCacheAsync));

            logger.LogTrace("Getting code insights for '{0}'.", filePath);

            // Get a code insight for the selected file directly from the service
            Stopwatch sw = Stopwatch.StartNew();
            IReadOnlyCollection<CodeInsight> codeInsights = await codeInsightsProvider.GetCachedCodeInsightsAsync(filePath, environment, timeframe, services);

            if (codeInsights == null || codeInsights.Count == 0)
            {
                logger.LogTrace("No code insights found for '{0}'.", filePath);
            }
            else
            {
                logger.LogTrace("Found {count} code insights for '{file}' in {elapsed}.", codeInsights.Count, filePath, sw.Elapsed.Humanize());

                HashSet<string> dismissedCodeInsights = await dismissedInsightsService.GetDismissedCodeInsightsAsync();

                foreach (CodeInsight codeInsight in codeInsights)
                {
                    codeInsight.IsDismissed = dismissedCodeInsights.Contains(codeInsight.Id);
                    codeInsight.Attributes.EnvironmentSlug = environment.Slug;

                    // NOTE: do not use the CodeInsights setter to avoid triggering change events, since these are big collections
                    _codeInsightsCache.AddOrUpdate(key: codeInsight.Id,
                                                   addValue: codeInsight,
                                                   updateValueFactory: (_, existingCodeInsight) =>
                                                   {
                                                       // If the code insight is either currently selected or still initializing, we want to update only its attributes and not
                                                       // overwrite creator/updator information, otherwise we still show a spinner in the selected code insight (even if the editor
                                                       // showing it isn't focused)
                                                       if (!existingCodeInsight.IsSelected &&
                                                           !existingCodeInsight.Initializing)
                                                       {
                                                           existingCodeInsight.Attributes = codeInsight.Attributes;
                                                           existingCodeInsight.Initialized = false;
                                                       }

                                                       return existingCodeInsight;
                                                   });
                }
            }

            IndexCodeInsights();

            // Trigger CodeInsightsChangedMessage with the file path to force the UI to update
            Messenger.Send<CodeInsightsChangedMessage>(new CodeInsightsChangedMessage(filePath));
        }

        /// <inheritdoc />
        public async Task RemapCodeInsightsAsync(string filePath)
        {
            Ensure.NotEmpty(filePath, nameof(RemapCodeInsightsAsync));

            try
            {
                // Throws if nothing has been indexed yet; the catch below logs it as a failed
                // remap.
                if (_codeInsightsIndex.TryGetValue(filePath, out HashSet<string> codeInsightsIds))
                {
                    logger.LogTrace("Remapping code insights for '{file}'.", filePath);
                    // The indexer reads the cache without locking, so an ID removed meanwhile
                    // makes this lookup throw; the catch turns that into a logged error.
                    await this.codeInsightsMapper.TryMapAsync(codeInsightsIds.Select(id => _codeInsightsCache[id]));
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to remap code insights.");
            }
        }

        /// <summary>
        /// Loads the content of an existing code insight and updates its attributes.
        /// </summary>
        /// <param name="existingCodeInsight">The code insight with their target information in the same file as the one open in the editor.</param>
        /// <remarks>This method must be called from a non-UI thread.</remarks>
        public async Task UpdateCodeInsightAsync(CodeInsight existingCodeInsight)
        {
            try
            {
                Ensure.NotNull(existingCodeInsight, nameof(UpdateCodeInsightAsync));
                Ensure.NotEmpty(existingCodeInsight.Id, nameof(UpdateCodeInsightAsync));

                this.logger.LogTrace("Updating code insight '{0}'.", existingCodeInsight.Id);

                // Get a code insight for the selected file directly from the service
                CodeInsight codeInsight = await GetCodeInsightAsync(existingCodeInsight.Id);
                CodeInsightAttributes newAttributes = codeInsight.Attributes;

                // Fire-and-forget means the method can return before the attributes are applied,
                // and an error inside the dispatched action is not caught here.
                dispatcher.FireAndForget(() =>
                                         {
                                             existingCodeInsight.Attributes = newAttributes;
                                         });
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to update code insight.");
            }
        }

        /// <summary>
        /// Indexes the code insights in the cache to be used for quick filtering by file and position.
        /// </summary>
        private void IndexCodeInsights()
        {
            try
            {
                // Create a mapping from file path to code insights
                // Use HashSet since we can get countless file and span matches, so let's not duplicate entries
                Dictionary<string, HashSet<string>> map = new Dictionary<string, HashSet<string>>();
                // Dismissed insights and those without located targets never enter the index, so
                // they can only be reached through CodeInsights, not by file.
                foreach ((string ciId, string filePath) in from kvp in _codeInsightsCache
                                                           where kvp.Value != null &&
                                                                 !kvp.Value.IsDismissed &&
                                                                 kvp.Value.HasTargets
                                                           from target in kvp.Value.Attributes.Targets
                                                           where target.HasLocation
                                                           select (kvp.Value.Id, target.Location.FilePath))
                {
                    if (map.TryGetValue(filePath, out HashSet<string> existing))
                    {
                        existing.Add(ciId);
                    }
                    else
                    {
                        map.Add(filePath, new HashSet<string>() { ciId });
                    }
                }

                // Swap even if the new map contains no code insights, to correctly handle the case where
                // the user opened a new solution for which no information is available.
                // The new map is built fully before being swapped in, and the old one is left as it
                // is, so readers see either the old or the new index, never a half-filled one.
                _codeInsightsIndex = map;
            }
            catch (Exception e)
            {
                this.logger.LogError(e, "Failed to index code insights.");
            }
        }

        /// <summary>
        /// Bypasses the cache to perform a full refresh.
        /// </summary>
        private void TriggerBackgroundRefresh(string service = "")
        {
            // Checked first so shutdown neither schedules jobs nor clears the cache.
            if (session.IsShuttingDown)
            {
                // Stop getting code insights if VS is shutting down
                return;
            }

            try
            {
                // Refreshing needs a signed-in user, an open solution and a ready scheduler;
                // otherwise the cache is emptied instead.
                if (scheduler.IsInitialized && session.IsSignedIn && session.IsSolutionOpen)
                {
                    if (string.IsNullOrEmpty(service))
                    {
                        // A null job map means a refresh of every service; a named service is
                        // passed under the "service" key.
                        scheduler.TriggerJobAsync<GetCodeInsightsJob>(null);
                    }
                    else
                    {
                        scheduler.TriggerJobAsync<GetCodeInsightsJob>(new Dictionary<string, object>() { { "service", service } });
                    }
                }
                else
                {
                    // The index is not rebuilt here, so it still lists IDs for removed insights;
                    // GetCodeInsights skips those because the cache lookup fails.
                    _codeInsightsCache.Clear();
                    Messenger.Send<CodeInsightsChangedMessage>();
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to refresh code insights.");
            }
        }

        /// <summary>
        /// Removes all cached code insights that no longer fall into the current timeframe, or that are from a different environment, to free up memory.
        /// </summary>
        private void RemoveOutdatedCodeInsights(Timeframe timeframe, HostEnvironment environment)
        {
            Ensure.NotNull(timeframe, nameof(RemoveOutdatedCodeInsights));
            Ensure.NotNull(environment, nameof(RemoveOutdatedCodeInsights));
            Ensure.NotEmpty(environment.Slug, nameof(RemoveOutdatedCodeInsights));

            // An insight is dropped when its environment differs or its LastSeen falls outside the
            // timeframe; the list is built first so the dictionary is not changed while
            // enumerated.
            List<string> toRemove = _codeInsightsCache
                                   .Where(kvp => kvp.Value.Attributes.EnvironmentSlug != environment.Slug ||
                                                 !timeframe.Contains(kvp.Value.Attributes.LastSeen))
                                   .Select(kvp => kvp.Key)
                                   .ToList();

            if (toRemove.Count > 0)
            {
                logger.LogTrace("Removing {0} code insights from cache.", toRemove.Count);

                foreach (string id in toRemove)
                {
                    _codeInsightsCache.TryRemove(id, out var _);
                }
            }
        }

        /// <inheritdoc />
        public async Task DismissCodeInsightAsync(CodeInsight codeInsight)
        {
            Ensure.NotNull(codeInsight, nameof(DismissCodeInsightAsync));

            // The service marks the insight dismissed; the index changes on the next cache update.
            await this.dismissedInsightsService.DismissAsync(codeInsight);
            Messenger.Send<CodeInsightsChangedMessage>();
        }

        /// <inheritdoc />
        public async Task RestoreCodeInsightAsync(CodeInsight codeInsight)
        {
            Ensure.NotNull(codeInsight, nameof(RestoreCodeInsightAsync));

            await this.dismissedInsightsService.RestoreAsync(codeInsight);

            // Reindexed at once, as a cache update while it was dismissed left it out of the index.
            IndexCodeInsights();
            Messenger.Send<CodeInsightsChangedMessage>();
        }

        public void Receive(SolutionChangedMessage _)
        {
            TriggerBackgroundRefresh();
        }

        public void Receive(UserSignInMessage _)
        {
            TriggerBackgroundRefresh();
        }

        public void Receive(RefreshCodeInsightsMessage _)
        {
            TriggerBackgroundRefresh();
        }

        public void Receive(ServiceAddedMessage message)
        {
            Ensure.NotNull(message, nameof(Receive));
            Ensure.NotEmpty(message.Service, nameof(Receive));

            // A newly owned service triggers a refresh limited to that service instead of a full
            // reload.
            TriggerBackgroundRefresh(message.Service);
        }

        public void Receive(ServiceRemovedMessage message)
        {
            Ensure.NotNull(message, nameof(Receive));
            Ensure.NotEmpty(message.Service, nameof(Receive));

            try
            {
                List<string> codeInsightIds = _codeInsightsCache.Values
                                                                .Where(ci => ci.HasTargets && ci.Attributes.Targets.Any(target => target.Service == message.Service))
                                                                .Select(ci => ci.Id)
                                                                .ToList();

                foreach (string id in codeInsightIds)
                {
                    _codeInsightsCache.TryRemove(id, out var _);
                }

                // Reindexed so the removed IDs disappear from the per-file lookup at once.
                IndexCodeInsights();

                // Must refresh the UI as the user removed a service from their owned services
                Messenger.Send<CodeInsightsChangedMessage>();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to handle service removed event.");
            }
        }
    }
}
