using Datadog.VisualStudio.Core.ViewModels;
using Datadog.VisualStudio.Core.Views;
using Microsoft.VisualStudio.PlatformUI;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class AddCodeInsightView : DialogWindow, IAddCodeInsightView
{
    public AddCodeInsightView(IAddCodeInsightViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    /// <summary>
    /// These explicit members forward to the WPF window, so callers can drive the dialog through
    /// the interfaces alone.
    /// </summary>
    bool? IAddCodeInsightView.ShowModal()
    {
        return this.ShowModal();
    }

    object IView.DataContext
    {
        get => this.DataContext;

        set => this.DataContext = value;
    }
}
