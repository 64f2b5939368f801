using System;
using System.ComponentModel.Composition;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Shared.ErrorsList;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Datadog.VisualStudio.Core.StaticAnalysis;
using Datadog.VisualStudio.Core.Services;
using Microsoft.Extensions.DependencyInjection;

// ReSharper disable AssignNullToNotNullAttribute
#pragma warning disable VSTHRD010
#pragma warning disable VSSDK007

namespace Datadog.VisualStudio.Shared.Editor.StaticAnalysis
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("any")]
    [TagType(typeof(StaticAnalysisViolationTag))]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    // ReSharper disable once ClassCannotBeInstantiated
    internal class StaticAnalysisViolationTaggerProvider : BaseTaggerProvider, IViewTaggerProvider
    {
        private readonly Lazy<IStaticAnalysisManager> manager =
            new Lazy<IStaticAnalysisManager>(
                () =>
                {
                    var serviceProvider = GetServiceProvider();

                    if (serviceProvider == null)
                    {
                        return null;
                    }

                    return serviceProvider.GetRequiredService<IStaticAnalysisManager>();
                });

        private readonly Lazy<IVisualStudioService> visualStudio =
            new Lazy<IVisualStudioService>(
                () =>
                {
                    var serviceProvider = GetServiceProvider();

                    if (serviceProvider == null)
                    {
                        return null;
                    }

                    return serviceProvider.GetRequiredService<IVisualStudioService>();
                });

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            // IErrorTag requests are left to the squiggle provider; a null buffer or a buffer
            // other than the view's own gets no tagger.
            if (buffer == null || textView.TextBuffer != buffer || typeof(T) == typeof(IErrorTag))
            {
                return null;
            }

            // For efficiency, tags should not be created per adornment manager (e.g. there should not be one instance of a 'squiggle'
            // tag for IWpfTextView (A) and a different instance for IWpfTextView (B)). Because of this, the same tagger is
            // returned to all callers. The tagger instance is scoped to the current view.

            if (textView.Properties.TryGetProperty(typeof(StaticAnalysisViolationTagger), out StaticAnalysisViolationTagger tagger))
            {
                return tagger as ITagger<T>;
            }

            // Does this file need to be analyzed?
            var language = LanguageUtils.ParseFromFileName(buffer.GetFileName());

            // Unsupported languages return null and nothing is stored on the view.
            if (SupportedLanguages.IsSupported(language))
            {
                // Reads userSettings.Value directly, so a null settings service fails here.
                tagger = new StaticAnalysisViolationTagger(TableDataSource.Instance, buffer, textView, manager.Value, visualStudio.Value, userSettings.Value.StaticAnalysisEnabled);
                textView.Properties[typeof(StaticAnalysisViolationTagger)] = tagger;
                // Starts at -1 so the first focus triggers analysis whenever the manager's time
                // differs from -1.
                textView.Properties[StaticAnalysisViolationTagger.CacheLastUpdateTimeProp] = -1L;

                // Subscribe for scenarios where the document / analysis might be out of date:
                // re-analyze on focus when the analysis cache changed since the last run.

                textView.GotAggregateFocus += (_, _) =>
                {
                    // Focus handlers are attached only once per view, because the tagger is
                    // created once and reused afterwards.
                    RequestCodeAnalysis(textView, manager.Value, tagger);
                };

                // The onboarding check is not awaited; tagger creation does not wait for it.
                manager.Value.OnboardingCheckAsync(language).Forget();
            }

            return tagger as ITagger<T>;
        }

        private void RequestCodeAnalysis(ITextView textView, IStaticAnalysisManager manager, StaticAnalysisViolationTagger tagger)
        {
            if (manager == null)
            {
                return;
            }

            // Without a stored time on the view nothing is requested.
            if (textView.Properties.TryGetProperty(StaticAnalysisViolationTagger.CacheLastUpdateTimeProp, out long previousSavedTime))
            {
                var cacheLastUpdateTime = manager.CacheLastUpdateTime;
                // Analysis runs only when the manager's cache time differs from the time stored on
                // the view.
                if (previousSavedTime != cacheLastUpdateTime)
                {
                    tagger.RequestAnalysisAsync(this, EventArgs.Empty);
                }
            }
        }
    }
}
