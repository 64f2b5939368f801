/*
 * Record that adds ProfileTypeId to CodeInsight.
 */
namespace Datadog.VisualStudio.Core.Models;

public record ProfilingCodeInsight : CodeInsight
{
    public string ProfileTypeId { get; set; }

    // Copy constructor
    protected ProfilingCodeInsight(ProfilingCodeInsight original)
        : base(original)
    {
        // The base copy runs first; ProfileTypeId is then copied so that clones and
        // with-expressions keep it.
        this.ProfileTypeId = original.ProfileTypeId;
    }
}
