/*
 * Light-bulb action that, when invoked, sends a DisableStaticAnalysisMessage on the default
 * weak-reference messenger, leaving the response to whichever recipients are registered, and shows
 * the Property icon.
 */
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Imaging.Interop;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal class DisableStaticAnalysisAction : BaseSuggestedAction
{
    public override string DisplayText { get; } = "Disable static analysis";

    public override void Invoke(CancellationToken cancellationToken)
    {
        WeakReferenceMessenger.Default.Send(new DisableStaticAnalysisMessage());
    }

    public override ImageMoniker IconMoniker => KnownMonikers.Property;
}
