using System;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Shared.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Shared.Services;

/// <summary>
/// Creates views through the package's container: by view type, or by the kind of an editor
/// adornment tag, each adornment view with a new view model updated from the tag.
/// </summary>
internal class ViewFactory : IViewFactory
{
    private readonly IServiceProvider services;

    public ViewFactory(IServiceProvider services)
    {
        this.services = services;
    }

    public T Create<T>() where T : IView => services.GetRequiredService<T>();

    /// <summary>
    /// Null for a tag of another kind, or one its view model does not take.
    /// </summary>
    public IView Create(IAdornmentTag tag)
    {
        (IView view, IAdornmentViewModel viewModel) = tag switch
        {
            ICodeInsightsAdornmentTag => (new CodeInsightsAdornmentView(), services.GetRequiredService<CodeInsightsAdornmentViewModel>()),
            ILogLineAdornmentTag => (new LogPatternsAdornmentView(), services.GetRequiredService<LogPatternsAdornmentViewModel>()),
            ILogMessageAdornmentTag or ILogInsightAdornmentTag => ((IView)new LogInsightAdornmentView(), (IAdornmentViewModel)services.GetRequiredService<LogInsightAdornmentViewModel>()),
            _ => (null, null),
        };

        if (viewModel is null || !viewModel.Update(tag))
        {
            return null;
        }

        view.DataContext = viewModel;
        return view;
    }
}
