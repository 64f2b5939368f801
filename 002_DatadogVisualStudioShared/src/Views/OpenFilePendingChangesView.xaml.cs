/*
 * Modal dialog that offers a stash or a force-change choice. Each button handler stores its choice
 * in Result and closes the dialog with DialogResult true.
 */
using System;
using System.Windows;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for OpenFilePendingChangesView.xaml
    /// </summary>
    public sealed partial class OpenFilePendingChangesView : IOpenFilePendingChangesView
    {
        public OpenFilePendingChangesView()
        {
            InitializeComponent();
        }

        public PendingChangesDialogResult Result { get; set; }

        // these methods are referenced from the .xaml file so it's required
#pragma warning disable IDE0051 // Remove unused private members
        private void Stash(object sender, EventArgs e)
        {
            // Callers should read Result only after ShowModal returns true; a dialog closed any
            // other way leaves Result at the enum default for a new view.
            Result = PendingChangesDialogResult.Stash;
            DialogResult = true;
            Close();
        }

        private void ForceCheckout(object sender, EventArgs e)
        {
            // ForceCheckout maps to ForceChange, the name the result enum uses.
            Result = PendingChangesDialogResult.ForceChange;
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

        bool? IOpenFilePendingChangesView.ShowModal()
        {
            return ShowModal();
        }

        #endregion
    }
}
