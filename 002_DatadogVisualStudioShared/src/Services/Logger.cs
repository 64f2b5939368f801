using System;
using System.Threading.Tasks;

using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Shared.Logger;

using Community.VisualStudio.Toolkit;

namespace Datadog.VisualStudio.Shared.Services
{
    /// <summary>
    /// A simple logging service to write to the "Datadog" pane in the output window. It is also the
    /// output of the extension's Microsoft.Extensions.Logging loggers.
    /// </summary>
    internal class Logger : ILogger, ILoggerOutput
    {
        private static Guid paneGuid = new("D331A2FE-EC1C-4CCE-BE8C-6B11DF1D3095");
        private const string paneTitle = "Datadog";

        private static OutputWindowPane? pane;
        private static Task? paneTask;

        public void Log(Exception exception)
        {
            // These sync overloads do not wait, and a write failure never reaches the caller.
            LogAsync(exception, string.Empty).Forget();
        }

        public void Log(Exception exception, string message)
        {
            LogAsync(exception, message).Forget();
        }

        public void Log(string message)
        {
            LogAsync(message).Forget();
        }

        public async Task LogAsync(string message)
        {
            try
            {
                // The pane is looked up once and cached in a static field shared by all logger
                // instances.
                if (pane == null)
                {
                    await EnsurePaneOnceAsync();
                }

                // If the pane could not be found or created this stays null, and the await throws
                // into the empty catch, so the message is dropped.
                await pane?.WriteLineAsync(message);
            }
            catch
            {
            }
        }

        public Task LogAsync(Exception exception)
        {
            return LogAsync(exception?.ToString());
        }

        public Task LogAsync(Exception exception, string message)
        {
            // An empty message logs only the exception text; otherwise the message comes first,
            // with the exception on the next line.
            message = string.IsNullOrEmpty(message) ? exception?.ToString() : message + Environment.NewLine + exception;
            return LogAsync(message);
        }

        Task ILoggerOutput.InitializeAsync() => EnsurePaneOnceAsync();

        Task ILoggerOutput.WriteAsync(string message) => LogAsync(message);

        /// <summary>
        /// Calls made while a lookup runs share it, so only one pane is created; once a lookup has
        /// ended without a pane, the next call looks again.
        /// </summary>
        private static Task EnsurePaneOnceAsync() => paneTask = paneTask is { IsCompleted: false } ? paneTask : EnsurePaneAsync();

        private static async Task EnsurePaneAsync()
        {
            // The lookup runs first so an existing pane is reused before a new one is created.
            pane = await VS.Windows.GetOutputWindowPaneAsync(paneGuid);

            if (pane == null)
            {
                try
                {
                    pane = await VS.Windows.CreateOutputWindowPaneAsync(paneTitle, true);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
