/*
 * Builds the WPF content for a CodeLens details popup. When the model is CodeLensDetails, it
 * fetches the insights stored earlier under the model's DataPointId, wraps them in a
 * CodeLensViewModel and returns a CodeLensView. Any other model, any exception, or a TView that
 * CodeLensView can't be cast to yields null.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Datadog.VisualStudio.Core;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.CodeLens.Shared;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Datadog.VisualStudio.Shared.Views;

namespace Datadog.VisualStudio.Shared.CodeLens
{
    /// <summary>
    /// These attributes register the factory for converting CodeLensDetails models into
    /// FrameworkElement views.
    /// </summary>
    [Export(typeof(IViewElementFactory))]
    [Name("CodeLens details view element factory")]
    [TypeConversion(from:typeof(CodeLensDetails), to:typeof(FrameworkElement))]
    [Order]
    [SuppressMessage("Critical Code Smell", "S3881:\"IDisposable\" should be implemented correctly", Justification = "IViewElementFactory has no disposability at this point.")]
    public class ViewElementFactory : IViewElementFactory
    {
        public TView CreateViewElement<TView>(ITextView textView, object model) where TView : class
        {
            if (model is not CodeLensDetails codeLensDetails)
            {
                // Null tells the caller that this factory does not handle the given model.
                return null;
            }

            return CreateViewElement<TView>(codeLensDetails);
        }

        private TView CreateViewElement<TView>(CodeLensDetails codeLensDetails) where TView : class
        {
            try
            {
                var viewModel = new CodeLensViewModel
                {
                    CodeInsights = CodeLensConnectionHandler.GetDetailsData(codeLensDetails.DataPointId)
                };

                // The as-cast yields null when the requested TView is not a type CodeLensView can
                // be converted to.
                return new CodeLensView(viewModel) as TView;
            }
            catch (Exception ex)
            {
                // Failures are logged and null is returned, so no view is shown instead of an
                // exception escaping.
                ex.Log();
                return null;
            }
        }
    }
}
