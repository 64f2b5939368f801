/*
 * MEF-exported provider that gives C# document views one logs tagger per text buffer. It resolves
 * the tagger from the service provider, initializes it with the buffer, and caches it in the
 * buffer's properties so every later request for that buffer returns the same instance.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

[TagType(typeof(LogsTag))]
[Export(typeof(ITaggerProvider))]
[ContentType("CSharp")]
[TextViewRole(PredefinedTextViewRoles.Document)]
public class LogsTaggerProvider : BaseTaggerProvider, ITaggerProvider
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

        // The key is the lambda's return type, ILogsTagger, matching the key the tagger removes on
        // Dispose. The as cast returns null when the tagger does not implement ITagger<T>.
        return
            buffer.Properties.GetOrCreateSingletonProperty(() =>
                      GetServiceProvider().GetRequiredService<ILogsTagger>().Initialize(buffer)) as
                  ITagger<T>;
    }
}
