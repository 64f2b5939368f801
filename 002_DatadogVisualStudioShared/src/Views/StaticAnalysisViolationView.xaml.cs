using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for StaticAnalysisViolationView.xaml
    /// </summary>
    public sealed partial class StaticAnalysisViolationView : UserControl
    {
        public StaticAnalysisViolationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This sets the binding source at construction for callers that have one ready.
        /// </summary>
        public StaticAnalysisViolationView(object dataContext)
            : this()
        {
            DataContext = dataContext;
        }

        // this method is referenced from the .xaml file so it's required
#pragma warning disable IDE0051 // Remove unused private members
        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
#pragma warning restore IDE0051 // Remove unused private members
        {
            OpenHyperlink(e.Uri.ToString());
        }

        private void OpenHyperlink(string url)
        {
            // Only http and https links are opened; any other scheme, such as "file:", is ignored.
            if (!url.IsUri())
            {
                return;
            }

            try
            {
                // .NET Framework starts processes through the shell by default, so a URL opens in
                // the default browser.
                Process.Start(url);
            }
            catch
            {
                // nothing else to do really
            }
        }
    }
}
