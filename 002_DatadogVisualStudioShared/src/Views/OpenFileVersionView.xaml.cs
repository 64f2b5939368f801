/*
 * Modal dialog with three choices: preview, checkout or open current. Each handler stores its
 * choice in Result before closing with DialogResult true. A true result from ShowModal tells the
 * caller that Result holds a pick; nothing here sets Result otherwise.
 */
using System;
using System.Windows;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for OpenFileVersionView.xaml
    /// </summary>
    public sealed partial class OpenFileVersionView : IOpenFileVersionView
    {
        public OpenFileVersionView()
        {
            InitializeComponent();
        }

        public OpenFileVersionDialogResult Result { get; set; }

        // these methods are referenced from the .xaml file so it's required
#pragma warning disable IDE0051 // Remove unused private members
        private void Preview(object sender, EventArgs e)
        {
            Result = OpenFileVersionDialogResult.Preview;
            // DialogResult true is what ShowModal hands back to the caller.
            DialogResult = true;
            Close();
        }

        private void Checkout(object sender, EventArgs e)
        {
            Result = OpenFileVersionDialogResult.Checkout;
            DialogResult = true;
            Close();
        }

        private void OpenCurrent(object sender, EventArgs e)
        {
            Result = OpenFileVersionDialogResult.OpenCurrent;
            DialogResult = true;
            Close();
        }
#pragma warning restore IDE0051 // Remove unused private members

        #region IView members implementation

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Explicit interface member that forwards to the window's own ShowModal, so callers
        /// through the interface get the same nullable result.
        /// </summary>
        bool? IOpenFileVersionView.ShowModal()
        {
            return ShowModal();
        }

        #endregion
    }
}
