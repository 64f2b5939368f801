/*
 * Carries the code insight that was selected, so receivers can act on it.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Messages;

public class SelectCodeInsightMessage
{
    public SelectCodeInsightMessage(CodeInsight insight)
    {
        CodeInsight = insight;
    }

    public CodeInsight CodeInsight { get; }
}
