/*
 * Status bar control bound to the view model it receives. IView's DataContext maps onto the WPF
 * DataContext, so the view model can be swapped through the interface.
 */
using System.Windows.Controls;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Core.ViewModels;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    public partial class StatusBarView : UserControl, IStatusBarView
    {
        public StatusBarView(IStatusBarViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        #region IView members implementation

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        #endregion
    }
}
