/*
 * Shows Visual Studio message boxes and the Win32 open-file dialog for the extension, converting
 * between its DialogIcon/DialogResult enums and the shell's OLEMSGICON values and button ids. Each
 * message method ends in Show, which converts both ways by numeric value and falls back to no icon
 * or DialogResult.None when a number has no matching member. CheckStaticAnalyzerStatusAsync runs a
 * fixed series of readiness checks and shows one message for the first that fails.
 */
using System;

using Community.VisualStudio.Toolkit;

using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.StaticAnalysis;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace Datadog.VisualStudio.Shared.Services
{
    internal class DialogService : IDialogService
    {
        public DialogResult ShowDialog(string message, DialogIcon icon = DialogIcon.None)
        {
            // A single OK button with an empty title.
            return Show(message, icon, OLEMSGBUTTON.OLEMSGBUTTON_OK);
        }

        /// <summary>
        /// Offers Yes and No, so the answer is DialogResult.Yes or DialogResult.No.
        /// </summary>
        public DialogResult ShowConfirmation(string message)
        {
            return Show(message, DialogIcon.Query, OLEMSGBUTTON.OLEMSGBUTTON_YESNO);
        }

        public DialogResult ShowError(string message)
        {
            return ShowDialog(message, DialogIcon.Critical);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so the user sees at most one message;
        /// the result is true only when a solution is open, the analyzer is installed, ready and
        /// has loaded rules, and rules apply.
        /// </summary>
        public async Task<bool> CheckStaticAnalyzerStatusAsync(IVisualStudioService visualStudio, IStaticAnalysisManager manager)
        {
            if (!await visualStudio.IsSolutionOpenAsync())
            {
                ShowDialog("Open a solution to run static code analysis.", DialogIcon.Info);
                return false;
            }

            if (!manager.IsInstalled)
            {
                ShowError("The static analyzer is not installed. See the output log for more information.");
                return false;
            }

            // Not yet ready and rules not yet loaded are reported alike, as a wait rather than an
            // error.
            if (!manager.IsReady || !manager.RulesLoaded)
            {
                ShowDialog("The static analyzer is still starting. Please try again in a moment.", DialogIcon.Info);
                return false;
            }

            if (!manager.HasRules)
            {
                ShowDialog("No static analysis rules apply to this solution.", DialogIcon.Info);
                return false;
            }

            return true;
        }

        private static DialogResult Show(string message, DialogIcon icon, OLEMSGBUTTON buttons)
        {
            // DialogIcon is converted by its numeric value; a value that is not an OLEMSGICON
            // member shows no icon instead of passing an undefined one to the shell.
            var iconValue = Enum.IsDefined(typeof(OLEMSGICON), (int)icon) ? (OLEMSGICON)icon : OLEMSGICON.OLEMSGICON_NOICON;
            var result = VS.MessageBox.Show(message, string.Empty, iconValue, buttons, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            // The box returns an integer button id; it maps to DialogResult by number, and any id
            // with no DialogResult member becomes None.
            return Enum.IsDefined(typeof(DialogResult), (int)result) ? (DialogResult)result : DialogResult.None;
        }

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
            // ShowDialog returns a nullable bool, and both null and false count as a cancel.
            if (result != null && result.Value)
            {
                filePath = dialog.FileName;
                return DialogResult.OK;
            }

            // The out parameter must be set on every path, so a cancel yields null along with
            // DialogResult.Cancel.
            filePath = null;
            return DialogResult.Cancel;
        }
    }
}
