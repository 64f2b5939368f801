/*
 * Pairs a static analysis violation with an editor tracking span, so the violation's location can
 * follow the text as the buffer is edited; both are required and fixed once constructed.
 */
using System;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Text;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis;

internal class ViolationTrackingSpan
{
    public ViolationTrackingSpan(ITrackingSpan trackingSpan, StaticAnalysisViolation violation)
    {
        TrackingSpan = trackingSpan ?? throw new ArgumentNullException(nameof(trackingSpan));
        Violation = violation ?? throw new ArgumentNullException(nameof(violation));
    }

    public ITrackingSpan TrackingSpan { get; }

    public StaticAnalysisViolation Violation { get; }
}
