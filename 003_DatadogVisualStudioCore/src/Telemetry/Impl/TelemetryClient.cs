/*
 * Records telemetry views, actions and errors as events. Each event is serialized to JSON bytes
 * the moment it is enqueued and then waits in a queue. One lock guards the queue, the active-view
 * table and the session context. The first event that arrives with no active session starts one,
 * and that session opens the two standard views. FlushAsync drains the queue into newline-joined
 * batches under the lock, then posts each batch after releasing it; send failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Telemetry.Impl
{
    /// <summary>
    /// Records views, actions and errors as events and sends them in newline-delimited batches to
    /// the intake. Nothing is recorded or sent unless the user allows usage statistics.
    /// </summary>
    public class TelemetryClient : ITelemetryClient, IDisposable
    {
        private const int MaxItemsPerBatch = 100;
        /// <summary>
        /// 512 × 1024 = 524,288 bytes per batch.
        /// </summary>
        private const int MaxBatchSize = 512 * 1024;

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

        private readonly object sync = new();
        private readonly Queue<byte[]> pendingEvents = new();
        private readonly Dictionary<string, TelemetryView> activeViews = new();
        /// <summary>
        /// One builder is shared across flushes and is only touched inside the lock.
        /// </summary>
        private readonly ITelemetryBatchBuilder batchBuilder = new TelemetryBatchBuilder("\n", MaxItemsPerBatch, MaxBatchSize);
        private readonly HttpClient httpClient = new();
        private readonly ILogger logger;
        private readonly IUserSettings userSettings;
        private readonly ITelemetryEventGenerator eventGenerator;
        private readonly string intakeAddress;
        private ITelemetryContext context;

        /// <param name="intakeAddress">Where batches are sent; the default is the public intake.</param>
        public TelemetryClient(ILogger logger, IUserSettings userSettings, ITelemetryEventGenerator eventGenerator, string intakeAddress = Consts.TelemetryIntake)
        {
            this.logger = logger;
            this.userSettings = userSettings;
            this.eventGenerator = eventGenerator;
            this.intakeAddress = intakeAddress;
        }

        /// <summary>
        /// Grows on every StartView, including restarts of a name that is already active, and never
        /// shrinks.
        /// </summary>
        public int TotalViews { get; private set; }

        /// <summary>
        /// The number of serialized events waiting for the next flush.
        /// </summary>
        public int PendingEvents
        {
            get
            {
                lock (sync)
                {
                    return pendingEvents.Count;
                }
            }
        }

        /// <summary>
        /// The user's usage statistics choice; null until the user has answered.
        /// </summary>
        public bool? IsEnabled
        {
            get => userSettings.SendUsageStatistics;
            set => userSettings.SendUsageStatistics = value;
        }

        public void StartSession(ITelemetryContext context)
        {
            lock (sync)
            {
                context.SessionId = Guid.NewGuid().ToString();
                context.SessionStart = DateTime.UtcNow;
                // The session is marked active and the context stored before the views start,
                // because StartView enqueues, and Enqueue would otherwise start yet another
                // session.
                context.IsSessionActive = true;
                this.context = context;
                StartView(Consts.TelemetryViewName);
                StartView(Consts.TelemetryEditorViewName);
            }
        }

        public void StopSession()
        {
            lock (sync)
            {
                // The keys are copied because StopView removes entries, and changing the
                // dictionary while enumerating it would throw.
                foreach (var viewName in new List<string>(activeViews.Keys))
                {
                    StopView(viewName);
                }

                if (context != null)
                {
                    context.IsSessionActive = false;
                }
            }
        }

        /// <summary>
        /// Sends an update of every active view, then everything pending.
        /// </summary>
        public void KeepAlive()
        {
            lock (sync)
            {
                foreach (var view in activeViews.Values)
                {
                    UpdateView(view);
                }
            }

            // Called after leaving the lock; FlushAsync takes the lock itself to drain the queue.
            FlushAsync().Forget();
        }

        public void StartView(string viewName)
        {
            lock (sync)
            {
                var view = new TelemetryView { ViewId = Guid.NewGuid().ToString(), ViewName = viewName, IsActive = true, StartTime = DateTime.UtcNow };
                // Starting a name that is already active replaces its entry; the earlier view gets
                // no closing update.
                activeViews[viewName] = view;
                TotalViews++;
                UpdateView(view);
            }
        }

        public void StopView(string viewName)
        {
            lock (sync)
            {
                if (activeViews.TryGetValue(viewName, out var view))
                {
                    activeViews.Remove(viewName);
                    view.IsActive = false;
                    UpdateView(view);
                }
            }
        }

        public void AddAction(string actionName, string viewName, TelemetryActionType actionType = TelemetryActionType.Click, Dictionary<string, object> attributes = null)
        {
            StopAction(StartAction(actionName, viewName, actionType, attributes));
        }

        public TelemetryAction StartAction(string actionName, string viewName, TelemetryActionType actionType = TelemetryActionType.Click, Dictionary<string, object> attributes = null)
        {
            return new TelemetryAction
            {
                Id = Guid.NewGuid().ToString(),
                ActionName = actionName,
                ActionType = actionType,
                ViewName = viewName,
                StartTime = DateTime.UtcNow,
                Attributes = attributes,
            };
        }

        public void StopAction(TelemetryAction action, Dictionary<string, object> attributes = null)
        {
            action.TimeSpent = DateTime.UtcNow - action.StartTime;
            if (attributes != null)
            {
                // Works on a copy, so the dictionary given to StartAction is not changed. Stop
                // values win: start {a:1} with stop {a:2, b:3} gives {a:2, b:3}.
                action.Attributes = new Dictionary<string, object>(action.Attributes ?? new Dictionary<string, object>());
                foreach (var attribute in attributes)
                {
                    action.Attributes[attribute.Key] = attribute.Value;
                }
            }

            lock (sync)
            {
                // When the view is no longer active, the action is still queued, but its ViewId is
                // left as it was.
                if (activeViews.TryGetValue(action.ViewName, out var view))
                {
                    view.ActionCount++;
                    action.ViewId = view.ViewId;
                }

                Enqueue(action);
            }
        }

        public void CancelAction(TelemetryAction action)
        {
            StopAction(action, new Dictionary<string, object> { { "canceled", true } });
        }

        public void StopActionWithError(TelemetryAction action, string message, Exception exception = null, Dictionary<string, object> attributes = null)
        {
            // Counted before StopAction, because the action is serialized there and must already
            // carry the error.
            action.ErrorCount++;
            StopAction(action, attributes);
            AddError(action.ViewName, message, exception, attributes, action.Id);
        }

        public void AddError(string viewName, string message, Exception exception = null, Dictionary<string, object> attributes = null)
        {
            AddError(viewName, message, exception, attributes, null);
        }

        /// <summary>
        /// Sends everything pending, in as many batches as it takes; drops it when the user has
        /// turned usage statistics off.
        /// </summary>
        public async Task FlushAsync()
        {
            var batches = new List<byte[]>();
            lock (sync)
            {
                // A null choice, meaning the user has not answered, counts as off just like false,
                // and everything pending is discarded.
                if (IsEnabled != true)
                {
                    pendingEvents.Clear();
                    return;
                }

                // If the builder refuses an event while it holds others, those are built into a
                // batch, the builder is reset, and the same event is tried again. If it is still
                // refused by the empty builder, it is dropped.
                while (pendingEvents.Count > 0)
                {
                    // An event too big for an empty batch is dropped.
                    if (batchBuilder.AddItem(pendingEvents.Peek()) || batchBuilder.IsEmpty())
                    {
                        pendingEvents.Dequeue();
                        continue;
                    }

                    // Reached only when a builder that already holds items refuses the event; the
                    // event stays at the head of the queue.
                    batches.Add(batchBuilder.Build());
                    batchBuilder.Reset();
                }

                // Closes the last, partly filled batch.
                if (!batchBuilder.IsEmpty())
                {
                    batches.Add(batchBuilder.Build());
                    batchBuilder.Reset();
                }
            }

            // Batches are posted one at a time, in queue order, outside the lock.
            foreach (var batch in batches)
            {
                await SendAsync(batch);
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        private void AddError(string viewName, string message, Exception exception, Dictionary<string, object> attributes, string actionId)
        {
            var error = new TelemetryError
            {
                Time = DateTime.UtcNow,
                Source = TelemetryErrorSource.Source,
                ErrorMessage = message,
                Exception = exception,
                ActionId = actionId,
                ViewName = viewName,
                Attributes = attributes,
            };

            lock (sync)
            {
                if (activeViews.TryGetValue(viewName, out var view))
                {
                    view.ErrorCount++;
                    error.ViewId = view.ViewId;
                }

                Enqueue(error);
            }
        }

        private void UpdateView(TelemetryView view)
        {
            view.DocumentVersion++;
            view.LastUpdate = DateTime.UtcNow;
            Enqueue(view);
        }

        /// <summary>
        /// Serializes the event as it is now; starts a session first when none is active.
        /// </summary>
        private void Enqueue(ITelemetryEvent telemetryEvent)
        {
            // A null choice counts as off here too, so nothing is queued before the user answers.
            if (IsEnabled != true)
            {
                return;
            }

            // Every caller here already holds the lock, and Monitor is reentrant, so
            // StartSession's own lock does not block.
            if (context?.IsSessionActive != true)
            {
                StartSession(CreateContext());
            }

            // Serialized now, so later changes to a view, such as a new DocumentVersion, do not
            // alter bytes already queued.
            pendingEvents.Enqueue(JsonSerializer.SerializeToUtf8Bytes(eventGenerator.Generate(context, telemetryEvent), JsonOptions));
        }

        private ITelemetryContext CreateContext()
        {
            // Generated once and stored in the settings, so later sessions report the same user.
            userSettings.InstallationId ??= Guid.NewGuid().ToString();

            return new TelemetryContext
            {
                Version = typeof(TelemetryClient).Assembly.GetName().Version,
                Environment = Consts.TelemetryEnvironment,
                Service = Consts.TelemetryService,
                ApiKey = Consts.TelemetryKey,
                ApiAddress = intakeAddress,
                ApplicationId = Consts.TelemetryAppId,
                User = new UserContext(userSettings.InstallationId),
                Device = new DeviceContext(),
                OperatingSystem = new OperatingSystemContext(),
                GlobalAttributes = new Dictionary<string, object>(),
            };
        }

        private async Task SendAsync(byte[] batch)
        {
            try
            {
                // Context is always set here, because nothing is queued before Enqueue has started
                // a session. Only the API key is escaped.
                var address = $"{context.ApiAddress}/api/v2/rum?ddsource=dotnet&ddtags=service:{context.Service},env:{context.Environment},version:{context.Version}&dd-api-key={Uri.EscapeDataString(context.ApiKey)}";
                using var content = new ByteArrayContent(batch);
                content.Headers.TryAddWithoutValidation("Content-Type", "text/plain;charset=UTF-8");
                using var response = await httpClient.PostAsync(address, content);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                // Any failure, including a non-success status, is logged and the batch is lost.
                logger.LogWarning(ex, "Failed to send telemetry.");
            }
        }
    }
}
