/*
 * Describes the data attached to a telemetry session: its identity and start time, user, device
 * and operating system details, and global attributes.
 */
using System;
using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Telemetry
{
	public interface ITelemetryContext
	{
		bool IsSessionActive { get; set; }

		string SessionId { get; set; }

		Version Version { get; set; }

		/// <summary>
		/// Environment, service, API key, address and application id have only getters, so callers
		/// cannot set them through this interface.
		/// </summary>
		string Environment { get; }

		string Service { get; }

		string ApiKey { get; }

		string ApiAddress { get; }

		string ApplicationId { get; }

		DateTime SessionStart { get; set; }

		UserContext User { get; set; }

		DeviceContext Device { get; set; }

		OperatingSystemContext OperatingSystem { get; set; }

		Action<ITelemetryContext> OnContextUpdateRequest { get; set; }

		IDictionary<string, object> GlobalAttributes { get; set; }

		void Update();
	}
}
