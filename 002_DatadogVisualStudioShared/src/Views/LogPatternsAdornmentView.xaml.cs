/*
 * Adornment placed below its text line, whose popup adapts its chrome to where WPF actually put
 * it. When the popup opens, its top edge is compared on screen with the bottom of its target. The
 * scroll viewer's 13-unit margin and the background's arrow side are then set on the edge nearest
 * the target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views
{
    public partial class LogPatternsAdornmentView : UserControl, IAdornmentView
    {
        public LogPatternsAdornmentView()
        {
            InitializeComponent();
        }

        public AdornmentPlacement Placement => AdornmentPlacement.Bottom;

        // this method is referenced from the .xaml file so it's required
#pragma warning disable IDE0051 // Remove unused private members
        private void PopupOpened(object sender, EventArgs e)
        {
            if (sender is not Popup popup || popup.Child is null)
            {
                return;
            }

            var popupTarget = popup.PlacementTarget;

            if (popupTarget is null)
            {
                return;
            }

            // Both points are in screen coordinates, so the comparison holds whatever their
            // parents are. Example: a target bottom at 400 and a popup top at 380 mean the popup
            // opened above the target.
            var targetBottomLeft = popupTarget.PointToScreen(new Point(0, popupTarget.RenderSize.Height));
            var popupTopLeft = popup.Child.PointToScreen(new Point(0, 0));

            if (popupTopLeft.Y < targetBottomLeft.Y)
            {
                scrollViewer.Margin = new(1, 1, 1, 13);
                adornmentBackgroundView.IsBelowTarget(isBelowTarget: false);
            }
            else
            {
                scrollViewer.Margin = new(1, 13, 1, 1);
                adornmentBackgroundView.IsBelowTarget(isBelowTarget: true);
            }
        }
#pragma warning restore IDE0051 // Remove unused private members

        #region IView Members

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        #endregion
    }
}
