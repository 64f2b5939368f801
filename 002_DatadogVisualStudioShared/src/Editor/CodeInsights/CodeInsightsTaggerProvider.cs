/*
 * MEF-exported provider that gives C# document views one code insights tagger per text buffer. The
 * tagger comes from the service provider, is initialized with the buffer, and is stored in the
 * buffer's properties so later requests reuse it.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.CodeInsights;

[Export(typeof(ITaggerProvider))]
[ContentType("CSharp")]
[TagType(typeof(CodeInsightsTag))]
[TextViewRole(PredefinedTextViewRoles.Document)]
public class CodeInsightsTaggerProvider : BaseTaggerProvider, ITaggerProvider
{
    /// <summary>
    /// Creates a tagger instance
    /// </summary>
    public ITagger<T> CreateTagger<T>(ITextBuffer buffer)
        where T : ITag
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }

        // The property key is the lambda's return type, ICodeInsightsTagger, which is the key
        // Dispose removes. The as cast yields null if the tagger does not implement ITagger<T>.
        return
            buffer.Properties.GetOrCreateSingletonProperty(() => GetServiceProvider().GetRequiredService<ICodeInsightsTagger>().Initialize(buffer)) as
                ITagger<T>;
    }
}
