/*
 * Exported through MEF as the editor's suggested-actions provider for any content type, it gives
 * each qualifying text view a StaticAnalysisActionsSource backed by a new violation-tag aggregator
 * created for that view.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis.SuggestedActions;

[Export(typeof(ISuggestedActionsSourceProvider))]
[ContentType("any")]
[Name("Datadog Code Analysis Actions")]
[TextViewRole(PredefinedTextViewRoles.Document)]
[TextViewRole(PredefinedTextViewRoles.Editable)]
[TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
internal class SuggestedActionsSourceProvider : ISuggestedActionsSourceProvider
{
    /// <summary>
    /// Filled in by MEF composition before CreateSuggestedActionsSource is called.
    /// </summary>
    [Import]
    private readonly IViewTagAggregatorFactoryService tagAggregatorFactory;

    public ISuggestedActionsSource CreateSuggestedActionsSource(ITextView textView, Microsoft.VisualStudio.Text.ITextBuffer textBuffer)
    {
        if (textBuffer == null || textView == null)
        {
            return null;
        }

        // The view must carry all three roles also named in the attributes; a view missing any of
        // them gets null, which means no Datadog actions for it.
        if (!textView.Roles.Contains(PredefinedTextViewRoles.Document) || !textView.Roles.Contains(PredefinedTextViewRoles.Editable) ||
            !textView.Roles.Contains(PredefinedTextViewRoles.PrimaryDocument))
        {
            return null;
        }

        // Each view gets its own aggregator, which the source unsubscribes from and disposes when disposed.
        return new StaticAnalysisActionsSource(tagAggregatorFactory.CreateTagAggregator<StaticAnalysisViolationTag>(textView));
    }
}
