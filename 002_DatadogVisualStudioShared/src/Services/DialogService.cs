using System;

using Community.VisualStudio.Toolkit;

using Datadog.VisualStudio.Core.Services;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace Datadog.VisualStudio.Shared.Services
{
    internal class DialogService : IDialogService
    {
        /// <summary>
        /// Icons and results are cast between enums by numeric value; values with no counterpart
        /// fall back to no icon and DialogResult.None.
        /// </summary>
        public DialogResult ShowDialog(string message, DialogIcon icon = DialogIcon.None)
        {
            var iconValue = Enum.IsDefined(typeof(OLEMSGICON), (int)icon) ? (OLEMSGICON)icon : OLEMSGICON.OLEMSGICON_NOICON;
            // Always shows a single OK button with an empty title.
            var result = VS.MessageBox.Show(message, string.Empty, iconValue, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            return Enum.IsDefined(typeof(DialogResult), (int)result) ? (DialogResult)result : DialogResult.None;
        }

        /// <summary>
        /// Despite its name this shows only an OK button, so it cannot return a negative answer.
        /// </summary>
        public DialogResult ShowConfirmation(string message)
        {
            return ShowDialog(message, DialogIcon.Information);
        }

        public DialogResult ShowError(string message)
        {
            return ShowDialog(message, DialogIcon.Error);
        }

        /// <summary>
        /// Any outcome other than an explicit true, including a null result, is treated as Cancel
        /// and sets filePath to null.
        /// </summary>
        public DialogResult ShowOpenFileDialog(out string filePath, bool checkFileExists = true, bool checkPathExists = true, string filter = null, string defaultExt = null)
        {
            var dialog = new OpenFileDialog
            {
                Filter = filter,
                DefaultExt = defaultExt,
                CheckFileExists = checkFileExists,
                CheckPathExists = checkPathExists
            };
            var result = dialog.ShowDialog();
            if (result != null && result.Value)
            {
                filePath = dialog.FileName;
                return DialogResult.OK;
            }

            filePath = null;
            return DialogResult.Cancel;
        }
    }
}
