using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Datadog.VisualStudio.Core.Telemetry
{
	public interface ITelemetryClient
	{
		/// <summary>
		/// Gets the total number of views opened in this session
		/// </summary>
		int TotalViews { get; }

		/// <summary>
		/// Gets the number of events being tracked awaiting submission to telemetry
		/// </summary>
		int PendingEvents { get; }

		/// <summary>
		/// Gets/sets whether Datadog telemetry is enabled
		/// </summary>
		bool? IsEnabled { get; set; }

		/// <summary>
		/// Starts a new telemetry session
		/// </summary>
		void StartSession(ITelemetryContext context);

		void StopSession();

		void KeepAlive();

		/// <summary>
		/// Views are started and stopped by name, so both calls must use the same string.
		/// </summary>
		void StartView(string viewName);

		void StopView(string viewName);

		/// <summary>
		/// Records a whole action in one call, with no handle to stop it later.
		/// </summary>
		void AddAction(string actionName, string viewName, TelemetryActionType actionType = TelemetryActionType.Click, Dictionary<string, object> attributes = null);

		/// <summary>
		/// Returns the action so the caller can close it with StopAction or StopActionWithError.
		/// </summary>
		TelemetryAction StartAction(string actionName, string viewName, TelemetryActionType actionType = TelemetryActionType.Click, Dictionary<string, object> attributes = null);

		void StopAction(TelemetryAction action, Dictionary<string, object> attributes = null);

		/// <summary>
		/// Ends an action the user cancelled, neither completed nor failed.
		/// </summary>
		void CancelAction(TelemetryAction action);

		void StopActionWithError(TelemetryAction action, string message, Exception exception = null, Dictionary<string, object> attributes = null);

		/// <summary>
		/// Errors attach to a view by name, and exception and attributes are optional.
		/// </summary>
		void AddError(string viewName, string message, Exception exception = null, Dictionary<string, object> attributes = null);

		/// <summary>
		/// Immediately flushes all pending events to the channel if enabled.
		/// </summary>
		Task FlushAsync();
	}
}
