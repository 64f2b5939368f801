using System.Collections.Generic;

namespace Datadog.VisualStudio.Core.Telemetry
{
    /// <summary>
    /// View id and name identify where an event happened. Attributes stays null until a caller sets
    /// it.
    /// </summary>
    public abstract class TelemetryEvent : ITelemetryEvent
    {
        /// <summary>
        ///     Gets or sets the current identifier of the view.
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        ///     Gets or sets the human readable name of the current view.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        ///     Gets or sets a collection of key/value pairs to send into the telemetry event.
        /// </summary>
        public Dictionary<string, object> Attributes { get; set; }
    }
}
