/*
 * Kinds of user action that a telemetry action can record.
 */
namespace Datadog.VisualStudio.Core.Telemetry;

public enum TelemetryActionType
{
    Custom,
    Click,
    Tap,
    Scroll,
    Swipe,
    Back,
    ApplicationStart,
    Select,
    User,
}
