/*
 * Shows code insights in an adornment placed at the bottom, and when its popup opens, turns the
 * callout background toward the code. It compares the screen point of the popup content's top-left
 * corner with that of the target's bottom-left corner. A higher popup means it sits above the
 * target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views;

public sealed partial class CodeInsightsAdornmentView : UserControl, IAdornmentView
{
    public CodeInsightsAdornmentView()
    {
        this.InitializeComponent();
    }

    public AdornmentPlacement Placement => AdornmentPlacement.Bottom;

    private void PopupOpened(object sender, EventArgs e)
    {
        if (sender is Popup popup && popup.Child != null)
        {
            var target = popup.PlacementTarget;
            if (target != null)
            {
                Point targetPoint = target.PointToScreen(new Point(0, target.RenderSize.Height));
                Point popupPoint = popup.Child.PointToScreen(new Point(0, 0));

                // The "Above target" case
                if (popupPoint.Y < targetPoint.Y)
                {
                    // The wider bottom margin keeps content clear of the downward notch that
                    // points at the target.
                    scrollViewer.Margin = new Thickness(1, 1, 1, 13);
                    adornmentBackgroundView.IsBelowTarget(false);
                }
                else
                {
                    // The wider top margin keeps content clear of the mirrored notch.
                    scrollViewer.Margin = new Thickness(1, 13, 1, 1);
                    adornmentBackgroundView.IsBelowTarget(true);
                }
            }
        }
    }

    object IView.DataContext
    {
        get => this.DataContext;

        set => this.DataContext = value;
    }
}
