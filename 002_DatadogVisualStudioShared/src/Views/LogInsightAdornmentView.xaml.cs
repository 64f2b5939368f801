/*
 * User control for the log insight adornment, placed to the left, passing its data context through
 * the view interface.
 */
using System.Windows.Controls;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class LogInsightAdornmentView : UserControl, IAdornmentView
{
    public LogInsightAdornmentView()
    {
        this.InitializeComponent();
    }

    public AdornmentPlacement Placement => AdornmentPlacement.Left;

    object IView.DataContext
    {
        get => this.DataContext;

        set => this.DataContext = value;
    }
}
