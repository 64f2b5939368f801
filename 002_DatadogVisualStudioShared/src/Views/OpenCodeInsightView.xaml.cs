/*
 * Shows the view model passed to the constructor and opens links from markdown commands and
 * hyperlinks. Both link handlers reduce their input to a string and share one path. That path
 * drops blank input, logs URLs that IsUri rejects, and logs any failure to launch. Dispose
 * releases that view model along with the logger.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Datadog.VisualStudio.Core.Views;
using Datadog.VisualStudio.Core.ViewModels;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Shared.Views
{
    public sealed partial class OpenCodeInsightView : UserControl, IOpenCodeInsightView, IDisposable
    {
        private bool disposed;
        private ILogger logger;

        public OpenCodeInsightView(ILogger logger, IOpenCodeInsightViewModel viewModel)
        {
            this.logger = logger;
            InitializeComponent();
            DataContext = viewModel;
        }

        // these methods are referenced from the .xaml file so they're required
#pragma warning disable IDE0051 // Remove unused private members
        private void OpenMarkdownHyperlink(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter carries the link; a missing parameter becomes null and is
            // ignored below.
            OpenHyperlink(e?.Parameter?.ToString());
        }

        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            OpenHyperlink(e?.Uri?.ToString());
        }
#pragma warning restore IDE0051 // Remove unused private members

        private void OpenHyperlink(string url)
        {
            // Blank or missing links are dropped silently, without logging.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // Only absolute http and https URIs reach the shell. A relative link such as
            // "docs/page" or one of another scheme such as "file:" is logged and not opened.
            if (!url.IsUri())
            {
                logger.LogError("Invalid URL address: '{url}'.", url);
                return;
            }

            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // Launch failures are logged and swallowed, so a bad link cannot throw out of the
                // event handler.
                logger.LogError(ex, "Failed to open URL address.");
            }
        }

        public void Dispose()
        {
            // Repeated calls return here, so the view model is disposed at most once.
            if (disposed)
            {
                return;
            }

            disposed = true;
            logger = null;

            // A view model that is not IDisposable stays as the DataContext.
            if (DataContext is IDisposable disposable)
            {
                disposable.Dispose();
                DataContext = null;
            }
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
