/*
 * Turns telemetry events into anonymous objects shaped as the JSON documents to serialize, with
 * one shape each for views, actions and errors. Generate picks the shape from the event's runtime
 * type. Each Create method combines event fields with session, user, device, OS and service values
 * from the context. Action and error events merge per-event attributes over the context's global
 * attributes. The Convert overloads turn enum values into lowercase strings and reject values they
 * have no case for.
 */
using System;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Telemetry.Impl
{
    public class TelemetryEventGenerator : ITelemetryEventGenerator
    {
        /// <summary>
        /// Written as the source of every event and as the error handling value.
        /// </summary>
        private const string Source = "android";
        private const string ViewType = "view";
        private const string ActionType = "action";
        private const string SessionType = "user";
        private const string ErrorType = "error";

        public object Generate(ITelemetryContext context, ITelemetryEvent telemetry)
        {
            object result;
            // Type patterns never match null, so a null event reaches default and throws
            // NotSupportedException, as does any other event type.
            switch (telemetry)
            {
                case TelemetryView view:
                    result = Create(context, view);
                    break;

                case TelemetryError error:
                    result = Create(context, error);
                    break;

                case TelemetryAction action:
                    result = Create(context, action);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }

        private object Create(ITelemetryContext context, TelemetryView view)
        {
            // Unlike actions and errors, a view builds its _dd inline with drift, document_version
            // and the session plan. Its context is the global attributes alone, not a merged copy.
            // date is in Unix milliseconds while time_spent is in nanoseconds.
            return new
            {
                _dd = new
                {
                    drift = 0,
                    format_version = 2,
                    document_version = view.DocumentVersion,
                    session = SessionPlan.Default
                },
                date = view.StartTime.ToUnixTimeMilliseconds(),
                source = Source,
                type = ViewType,
                view = new
                {
                    id = view.ViewId,
                    name = view.ViewName,
                    action = new
                    {
                        count = view.ActionCount
                    },
                    error = new
                    {
                        count = view.ErrorCount
                    },
                    resource = new
                    {
                        count = view.ResourceCount
                    },
                    is_active = view.IsActive,
                    time_spent = view.TimeSpent.TotalNanoseconds()
                },
                application = new
                {
                    id = context.ApplicationId
                },
                service = context.Service,
                version = context.Version,
                session = new
                {
                    type = SessionType,
                    id = context.SessionId,
                    has_replay = context.IsSessionActive
                },
                usr = context.User,
                device = context.Device,
                os = context.OperatingSystem,
                context = context.GlobalAttributes
            };
        }

        /// <summary>
        /// action.name and action.target.name both carry ActionName, and loading_time is TimeSpent
        /// in nanoseconds.
        /// </summary>
        private object Create(ITelemetryContext context, TelemetryAction action)
        {
            return new
            {
                _dd = DD.Default, 
                source = Source,
                type = ActionType,
                service = context.Service,
                version = context.Version,
                date = action.StartTime.ToUnixTimeMilliseconds(),
                action = new
                {
                    id = action.Id,
                    type = Convert(action.ActionType),
                    name = action.ActionName,
                    loading_time = action.TimeSpent.TotalNanoseconds(),
                    target = new
                    {
                        name = action.ActionName
                    },
                    error = new
                    {
                        count = action.ErrorCount
                    },
                },
                application = new
                {
                    id = context.ApplicationId
                },
                view = new
                {
                    id = action.ViewId,
                    name = action.ViewName
                },
                session = new
                {
                    id = context.SessionId,
                    type = SessionType
                },
                usr = context.User,
                device = context.Device,
                os = context.OperatingSystem,
                context = MergeAttributes(context.GlobalAttributes, action.Attributes)
            };
        }

        private object Create(ITelemetryContext context, TelemetryError error)
        {
            // action is null when ActionId is null or empty, and otherwise holds the single id in
            // a one-element array. stack and type are null when no Exception is attached. The
            // message goes through Mask.All before it is placed in the payload.
            return new          
            {
                _dd = DD.Default, 
                date = error.Time.ToUnixTimeMilliseconds(),
                type = ErrorType,
                source = Source,
                service = context.Service,
                version = context.Version,
                error = new
                {
                    is_crash = error.IsCrash,
                    source = Convert(error.Source),
                    message = Mask.All(error.ErrorMessage),
                    stack = error.Exception?.StackTrace,
                    type = error.Exception?.GetType().FullName,
                    handling = Source
                },
                action = string.IsNullOrEmpty(error.ActionId) ? null : new
                {
                    id = new [] { error.ActionId }
                },
                application = new
                {
                    id = context.ApplicationId
                },
                view = new
                {
                    id = error.ViewId,
                    name = error.ViewName
                },
                session = new
                {
                    id = context.SessionId,
                    type = SessionType
                },
                usr = context.User,
                device = context.Device,
                os = context.OperatingSystem,
                context = MergeAttributes(context.GlobalAttributes, error.Attributes)
            };
        }

        /// <summary>
        /// Starts from a new copy of the global attributes, so the context's dictionary is left
        /// unchanged, and per-event attributes then overwrite on key clashes. Example: global {env:
        /// a} and event {env: b, x: 1} give {env: b, x: 1}. A null attributes map leaves the copy
        /// as it is. A null global map makes the Dictionary constructor throw
        /// ArgumentNullException.
        /// </summary>
        private static Dictionary<string, object> MergeAttributes(
            IDictionary<string, object> globalAttributes, IDictionary<string, object> attributes)
        {

            var mergedAttributes = new Dictionary<string, object>(globalAttributes);
            if (attributes != null)
            {
                foreach (var keyValuePair in attributes)
                {
                    mergedAttributes[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            return mergedAttributes;
        }

        /// <summary>
        /// Select, User and Custom all map to "custom". Any value without a case throws
        /// NotSupportedException, so a new enum member needs a case here before events using it can
        /// be generated.
        /// </summary>
        private static string Convert(TelemetryActionType actionType)
        {
            string result;

            switch (actionType)
            {
                case TelemetryActionType.Select:
                case TelemetryActionType.User:
                case TelemetryActionType.Custom:
                    result = "custom";
                    break;

                case TelemetryActionType.Click:
                    result = "click";
                    break;

                case TelemetryActionType.Tap:
                    result = "tap";
                    break;

                case TelemetryActionType.Scroll:
                    result = "scroll";
                    break;

                case TelemetryActionType.Swipe:
                    result = "swipe";
                    break;

                case TelemetryActionType.Back:
                    result = "back";
                    break;
                case TelemetryActionType.ApplicationStart:
                    result = "application_start";
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }

        /// <summary>
        /// Maps each listed error source to its lowercase name, and unlisted values throw
        /// NotSupportedException.
        /// </summary>
        private static string Convert(TelemetryErrorSource source)
        {
            string result;
            switch (source)
            {
                case TelemetryErrorSource.Source:
                    result = "source";
                    break;

                case TelemetryErrorSource.Network:
                    result = "network";
                    break;

                case TelemetryErrorSource.Logger:
                    result = "logger";
                    break;
                default:
                    throw new NotSupportedException();
            }

            return result;
        }
    }
}
