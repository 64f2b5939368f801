/*
 * Modal dialog that collects a local folder path. Browse fills the text box from a folder picker,
 * and Clone accepts whatever the text box holds.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for CloneRepositoryView.xaml
    /// </summary>
    public sealed partial class CloneRepositoryView : ICloneRepositoryView
    {
        public CloneRepositoryView()
        {
            InitializeComponent();
        }

        public string LocalPath { get; set; }

#pragma warning disable IDE0051
        private void Clone(object sender, EventArgs e)
        {
            // Clicking Clone with an empty path does nothing and the dialog stays open.
            if (string.IsNullOrEmpty(PathTextBox.Text))
            {
                return;
            }

            // Re-reads the text box, so edits typed after browsing override the picked folder.
            LocalPath = PathTextBox.Text;
            DialogResult = true;
            Close();
        }

        private void Browse(object sender, EventArgs e)
        {
            var dialog = new FolderBrowserDialog();

            // Cancelling the picker leaves both the text box and LocalPath unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathTextBox.Text = LocalPath = dialog.SelectedPath;
            }
        }
#pragma warning restore IDE0051

        #region IView members implementation

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        bool? ICloneRepositoryView.ShowModal()
        {
            return ShowModal();
        }

        #endregion
    }
}
