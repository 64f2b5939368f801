/*
 * Gives Visual Studio's ISuggestedAction a base class where subclasses must supply only
 * DisplayText and Invoke. Every other member is an overridable virtual whose default reports no
 * telemetry id, no nested action sets, no preview, no icon and no gesture text.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal abstract class BaseSuggestedAction : ISuggestedAction
{
    public int Priority { get; set; }

    public abstract string DisplayText { get; }

    /// <summary>
    /// Steps an offset back by one, so 5 gives 4, except that 0 stays 0 so it never becomes -1.
    /// </summary>
    protected static int AdjustOffset(int offset) =>
        offset == 0 ? offset : offset - 1;

    public virtual bool TryGetTelemetryId(out Guid telemetryId)
    {
        telemetryId = Guid.Empty;
        return false; // We do not have a telemetry ID for this suggested action
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Completes at once with null rather than an empty set, matching HasActionSets being false by
    /// default.
    /// </summary>
    public virtual Task<IEnumerable<SuggestedActionSet>> GetActionSetsAsync(CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<SuggestedActionSet>>(null);

    public virtual Task<object> GetPreviewAsync(CancellationToken cancellationToken) =>
        Task.FromResult<object>(null);

    public virtual bool HasActionSets => false;

    public abstract void Invoke(CancellationToken cancellationToken);
    public virtual ImageMoniker IconMoniker => default;
    public virtual string IconAutomationText => null;

    public virtual string InputGestureText => null;

    public virtual bool HasPreview => false;
}
