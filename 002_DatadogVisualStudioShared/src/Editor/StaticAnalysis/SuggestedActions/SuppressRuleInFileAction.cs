/*
 * Suppresses a rule for the whole solution by sending a SuppressRuleForSolutionMessage with the
 * rule name through the default weak-reference messenger, leaving the edit to whichever recipient
 * handles that message.
 */
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

internal class SuppressRuleInFileAction : BaseSuggestedAction
{
    private readonly string ruleName;

    public SuppressRuleInFileAction(string ruleName)
    {
        this.ruleName = ruleName;
    }

    public override string DisplayText => "in Configuration File";

    public override void Invoke(CancellationToken cancellationToken)
    {
        WeakReferenceMessenger.Default.Send(new SuppressRuleForSolutionMessage(ruleName));
    }
}
