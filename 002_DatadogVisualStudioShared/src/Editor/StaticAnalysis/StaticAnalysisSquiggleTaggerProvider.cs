using System.ComponentModel.Composition;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Datadog.VisualStudio.Core.Services;

// ReSharper disable AssignNullToNotNullAttribute
#pragma warning disable VSTHRD010

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis
{
    // https://learn.microsoft.com/en-us/visualstudio/extensibility/walkthrough-display-warning-and-error-tags

    public class StaticAnalysisSquiggleTag : ErrorTag
    {
        /// <summary>
        /// Passes the squiggle type and tooltip straight to ErrorTag.
        /// </summary>
        public StaticAnalysisSquiggleTag(string squiggleType, object toolTipContent)
            : base(squiggleType, toolTipContent)
        {
        }
    }

    [Export(typeof(IViewTaggerProvider))]
    [ContentType("any")]
    [TagType(typeof(StaticAnalysisSquiggleTag))]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    // ReSharper disable once ClassCannotBeInstantiated
    public class StaticAnalysisSquiggleTaggerProvider : BaseTaggerProvider, IViewTaggerProvider
    {
        [Import]
        internal IViewTagAggregatorFactoryService TagAggregatorFactory { get; set; }
        
        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            // "T" is the type of tag we want produced, which should align with the 'tagtype' specified on the TagProvider; in this case, ErrorTag.
            // It is also possible that the tag is not intended to change per the text snapshot. For example, a tagger whose role is to provide parameter
            // information may rely solely on the text view caret position to determine what tag to provide. In those cases the 'buffer' is unused.

            if (buffer != textView.TextBuffer || typeof(T) != typeof(IErrorTag))
            {
                return null;
            }

            // For efficiency, tags should not be created per adornment manager (e.g. there should not be one instance of a 'squiggle'
            // tag for IWpfTextView (A) and a different instance for IWpfTextView (B)). Because of this, the same tagger is
            // returned to all callers. The tagger instance is scoped to the current view.

            if (textView.Properties.TryGetProperty(typeof(StaticAnalysisSquiggleTagger), out StaticAnalysisSquiggleTagger tagger))
            {
                // The tagger is stored per view, so repeated requests for the same view share one
                // instance.
                return tagger as ITagger<T>;
            }

            // Does this file need to be analyzed?
            var language = LanguageUtils.ParseFromFileName(buffer.GetFileName());

            // Unsupported languages get no tagger and are not cached, so the language is checked
            // again on every request.
            if (!SupportedLanguages.IsSupported(language))
            {
                return null;
            }

            // The squiggles are built from the violation tags, read through an aggregator over
            // this view.
            tagger = new StaticAnalysisSquiggleTagger(buffer, TagAggregatorFactory.CreateTagAggregator<StaticAnalysisViolationTag>(textView));
            textView.Properties[typeof(StaticAnalysisSquiggleTagger)] = tagger;

            return tagger as ITagger<T>;
        }
    }
}
