// Stand-in for the Community.VisualStudio.Toolkit extension methods, each in the namespace its callers import:
// logging an exception to Visual Studio's activity log, running a task without awaiting it, and the file behind a
// text buffer.
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;

namespace System
{
    public static class ToolkitExceptionExtensions
    {
        /// <summary>Writes the exception, after <paramref name="message"/> when given, to the activity log without waiting.</summary>
        public static void Log(this Exception exception, string message = null)
        {
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(() => exception.LogAsync(message));
        }

        public static async Task LogAsync(this Exception exception, string message = null)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var text = string.IsNullOrEmpty(message) ? exception.ToString() : message + Environment.NewLine + exception;
            ActivityLog.TryLogError(exception.Source ?? nameof(Exception), text);
        }
    }
}

namespace Microsoft.VisualStudio.Shell
{
    public static class ToolkitTaskExtensions
    {
        /// <summary>Lets the task run on; a failure is written to the activity log when <paramref name="logOnFailure"/> is set.</summary>
        public static void FireAndForget(this Task task, bool logOnFailure = true)
        {
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (Exception ex) when (logOnFailure)
                {
                    await ex.LogAsync();
                }
            });
        }
    }
}

namespace Microsoft.VisualStudio.Text
{
    public static class ToolkitTextBufferExtensions
    {
        /// <summary>The document the editor keeps for a buffer loaded from a file; null for other buffers.</summary>
        public static ITextDocument GetTextDocument(this ITextBuffer buffer)
        {
            return buffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document) ? document : null;
        }

        /// <summary>The path of the file behind the buffer; null when there is none.</summary>
        public static string GetFileName(this ITextBuffer buffer) => buffer.GetTextDocument()?.FilePath;
    }
}
