using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Util;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace Datadog.VisualStudio.Shared.Editor.Adornments;

/// <summary>
/// Ensures the AdornmentTagger is only created once for the same view.
/// </summary>
[Export(typeof(IViewTaggerProvider))]
[ContentType("CSharp")]
[TagType(typeof(IntraTextAdornmentTag))]
[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Local", Justification = "MEF")]
[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "MEF")]
internal class AdornmentTaggerProvider : BaseTaggerProvider, IViewTaggerProvider
{
    [Import]
    internal IBufferTagAggregatorFactoryService BufferTagAggregatorFactoryService;

    /// <summary>
    /// Resolved on first use and shared by every tagger this provider creates; it is null when no
    /// service provider is available.
    /// </summary>
    private readonly Lazy<IViewFactory> viewFactory = new(
        () =>
        {
            var serviceProvider = GetServiceProvider();
            return serviceProvider?.GetService<IViewFactory>();
        });

    public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer)
        where T : ITag
    {
        Ensure.NotNull(textView, nameof(CreateTagger));
        Ensure.NotNull(buffer, nameof(CreateTagger));

        // only add tags when the text buffer is the same as the view buffer
        if (buffer != textView.TextBuffer)
        {
            return null;
        }

        // AdornmentTagger will be singleton per view.
        // Creation of the tagger is complicated, to reduce the number of aggregators we will need to create.
        Lazy<ITagAggregator<AdornmentTag>> tagger = new(
            () => { return BufferTagAggregatorFactoryService.CreateTagAggregator<AdornmentTag>(textView.TextBuffer); });

        // One AdornmentTagger per view is kept in the view properties, keyed by type; if T does
        // not match its tag type, no tagger is returned.
        if (textView.Properties.GetOrCreateSingletonProperty(() => new AdornmentTagger((IWpfTextView)textView, tagger.Value, viewFactory.Value)) is not ITagger<T> taggerInstance)
        {
            return null;
        }

        return taggerInstance;
    }
}
