/*
 * Hosts a WebView2 browser for sign-in and lets the caller decide, at each navigation, whether to
 * close the window. Setup starts in the constructor without being awaited. Once WebView2 is ready
 * the control loads Address, so Address must be non-null by then. Each navigation's URI goes into
 * address before RequestClose runs, so the callback can read it through Address.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Web.WebView2.Core;
using Path = System.IO.Path;

namespace Datadog.VisualStudio.Shared.Views
{
    /// <summary>
    /// Interaction logic for AuthenticationView.xaml
    /// </summary>
    public sealed partial class AuthenticationView : IAuthenticationView, INotifyPropertyChanged
    {
        private string address;

        public AuthenticationView()
        {
            InitializeComponent();
            Datadog.VisualStudio.Extensions.Forget(InitializeAsync());
        }

        public Func<bool> RequestClose { get; set; }

        public string Address
        {
            get => address;
            set
            {
                address = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Address)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private async Task InitializeAsync()
        {
            // A null browser folder selects the installed WebView2 runtime, and the temp folder
            // holds the browser's user data.
            var env = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath());
            await webView.EnsureCoreWebView2Async(env);
            // Set only now: a Source set earlier would start the control's own initialization,
            // and the call above would then throw.
            webView.Source = new Uri(Address);
        }

        private void OnNavigationStarting(object sender, EventArgs args)
        {
            var argsCoreNavigation = (CoreWebView2NavigationStartingEventArgs)args;

            // Sets the field, not the property, so no PropertyChanged event fires for navigations.
            address = argsCoreNavigation.Uri;

            // RequestClose must be assigned before the first navigation; when it returns true, the
            // page never loads.
            if (RequestClose.Invoke())
            {
                argsCoreNavigation.Cancel = true;
                Close();
            }
        }

        #region IView members implementation

        object IView.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        bool? IAuthenticationView.ShowModal()
        {
            return ShowModal();
        }

        #endregion
    }
}
