/*
 * Tag that attaches one static analysis violation to a span of text. Annotation holds the
 * violation passed at construction and never changes.
 */
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Models.StaticAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis
{
    internal class StaticAnalysisViolationTag : ITag, IAdornmentTag
    {
        public StaticAnalysisViolationTag(StaticAnalysisViolation violation)
        {
            Annotation = violation;
        }

        public StaticAnalysisViolation Annotation { get; }
    }
}
