/*
 * Shared plan object, with Plan fixed at 1, embedded in view events' _dd.session.
 */
namespace Datadog.VisualStudio.Core.Telemetry
{
    public class SessionPlan
    {
        public static readonly SessionPlan Default = new SessionPlan();

        public int Plan { get; } = 1;
    }
}
