/*
 * Hosts a WebView2 browser for a WebBrowserPageItem data context, shows the page address relative
 * to the item's base URL, and forwards string messages posted by the page to the panel as remote
 * commands. Changes to InitialUrl or BaseUrl only record a time stamp; a dispatcher timer applies
 * them once two seconds have passed without another change, so editing a bound field does not
 * navigate on every keystroke. Every navigation goes through SetSource, which starts WebView2
 * initialization before setting Source, and each completed navigation refreshes the address box
 * and the back and forward buttons.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using vsmPanel.Dom;
using vsmPanel.Lib.Extensions;
using vsmPanel.Presentation.State;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;

namespace vsmPanel.Presentation.Controls {
    /// <summary>
    ///   Represents a view to the user.
    /// </summary>
    public partial class Browser {

        private readonly DispatcherTimer _dispatcherTimer;
        private PanelContext _panelContext;
        /// <summary>
        /// Time of the latest InitialUrl or BaseUrl change not yet applied; null means nothing is
        /// pending.
        /// </summary>
        private DateTime?    _lastChange;

        /// <summary>
        /// Becomes true only when the initialization-completed event arrives, not when InitWebView
        /// starts initialization.
        /// </summary>
        private bool _initializedWebView;
        /// <summary>
        /// Stays false when the runtime version lookup throws or returns null, and SetSource then
        /// never navigates.
        /// </summary>
        private bool _installed;

        public Browser() {
            InitializeComponent();

            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;

            if(webBrowser != null) {
                webBrowser.Loaded   += OnWebBrowserLoaded;
                webBrowser.Unloaded += OnWebBrowserUnloaded;
            }

            DataContextChanged += Browser_DataContextChanged;

            // Ticks every 0.33 s at idle priority, so a pending change is applied between about 2
            // and 2.33 seconds after the last edit.
            _dispatcherTimer = new DispatcherTimer(
                TimeSpan.FromSeconds(0.33),
                DispatcherPriority.ApplicationIdle,
                OnTimerTick,
                Dispatcher.CurrentDispatcher);
        }

        private WebBrowserPageItem PageItem {
            get { return DataContext as WebBrowserPageItem; }
        }

        /// <summary>
        /// The failure is logged and the core is requested again through EnsureCoreWebView2Async.
        /// </summary>
        private async void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e) {
            Log.Write($"WebView2 process failed with code {e.ExitCode} because: {e.Reason}. Kind: {e.ProcessFailedKind}. ProcessDescription: {e.ProcessDescription}");
            await webBrowser.EnsureCoreWebView2Async();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            _dispatcherTimer.Stop();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // Web messages are ignored until this returns a context.
            _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Example: a change stamped at 10:00:00.0 is skipped by a tick at 10:00:01.9 and applied
        /// by the tick at 10:00:02.2; every newer change moves the stamp forward again.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e) {
            // Handle delayed changes for the web browser.
            if(PageItem != null && _lastChange.HasValue && (DateTime.Now - _lastChange.Value).TotalSeconds >= 2) {
                // Clear for next user input.
                _lastChange = null;

                // Update data-bound controls.
                baseUrlText.Visibility = PageItem.BaseUrl.IsVisible() ? Visibility.Visible : Visibility.Collapsed;
                urlTextBox.Text        = PageItem.InitialUrl;

                // Set new URI.
                SetSource(PageItem.EffectiveUrl);
            }
        }

        /// <summary>
        /// The hard casts require any non-null data context to be a WebBrowserPageItem.
        /// </summary>
        private void Browser_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if(e.OldValue != null) {
                ((WebBrowserPageItem)e.OldValue).PropertyChanged -= PageItem_PropertyChanged;
            }

            if(e.NewValue != null) {
                ((WebBrowserPageItem)e.NewValue).PropertyChanged += PageItem_PropertyChanged;
            }
        }

        private void PageItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == "InitialUrl") {
                _lastChange = DateTime.Now;
            }

            if(e.PropertyName == "BaseUrl") {
                _lastChange = DateTime.Now;
            }
        }

        /// <summary>
        /// PageItem is read here without a null check, so a page item must already be set when the
        /// browser loads.
        /// </summary>
        private void OnWebBrowserLoaded(object sender, RoutedEventArgs e) {
            webBrowser.NavigationCompleted += OnWebBrowserNavigated;

            urlTextBox.Text = PageItem.InitialUrl;
            baseUrlText.Visibility = PageItem.BaseUrl.IsVisible() ? Visibility.Visible : Visibility.Collapsed;

            // Only an exception shows the not-installed overlay; a null version string leaves
            // _installed false without it.
            try {
                _installed = CoreWebView2Environment.GetAvailableBrowserVersionString() != null;
            } catch(Exception) {
                notInstalledOverlay.Visibility = Visibility.Visible;
                webBrowser.Visibility          = Visibility.Collapsed;
            }

            // Set source after everything was initialised completely.
            SetSource(PageItem.EffectiveUrl);
        }

        private void OnWebBrowserUnloaded(object sender, RoutedEventArgs e) {
            webBrowser.NavigationCompleted -= OnWebBrowserNavigated;
        }

        private void SetSource(string uriString) {
            // The "edge:" prefix is matched without regard to case.
            if(!_installed || uriString.StartsWith("edge:", StringComparison.InvariantCultureIgnoreCase)) {
                return;
            }
            InitWebView();
            // Relative or malformed text fails TryCreate and is ignored, though InitWebView has
            // already run.
            if  (Uri.TryCreate(uriString, UriKind.Absolute, out var newUri)) {
                webBrowser.Source = newUri;
            }
        }

        private void InitWebView() {
            if(_initializedWebView) {
                return;
            }
            webBrowser.CoreWebView2InitializationCompleted += WebBrowser_CoreWebView2InitializationCompleted;

            // The user data folder lies under the roaming AppData folder. The control creates the
            // environment itself without blocking the calling thread.
            webBrowser.CreationProperties = new CoreWebView2CreationProperties {
                UserDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telvatra", "vsmPanel")
            };
            // The task is not awaited; completion is reported through the event attached above,
            // which must be attached before this call.
            webBrowser.EnsureCoreWebView2Async();
        }

        private void WebBrowser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e) {
            _initializedWebView = true;
            // These handlers can only be attached here, once CoreWebView2 exists.
            webBrowser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            webBrowser.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
        }

        /// <summary>
        /// A page posts a command (window.chrome.webview.postMessage with a string); it goes to
        /// the server with this page item and the address of the page that sent it.
        /// </summary>
        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e) {
            if(PageItem == null || _panelContext == null) {
                return;
            }

            string command;
            try {
                // Throws ArgumentException when the message was posted as JSON rather than a
                // string.
                command = e.TryGetWebMessageAsString();
            } catch(ArgumentException) {
                // Only string messages are commands.
                return;
            }

            _panelContext.RaiseDispatchRemoteMessage(this, new DispatchBrowserCommandMessage(command, PageItem.Rsn, new Uri(e.Source)));
        }

        private void OnWebBrowserNavigated(object sender, CoreWebView2NavigationCompletedEventArgs e) {
            if(PageItem == null) {
                return;
            }

            // Update GUI.
            if(e.IsSuccess && !string.IsNullOrWhiteSpace(webBrowser.Source.ToString())) {
                string wholePart = webBrowser.Source.ToString();

                if(wholePart.StartsWith(PageItem.BaseUrl)) {
                    string subPart = wholePart.Substring(PageItem.BaseUrl.Length, wholePart.Length - PageItem.BaseUrl.Length);
                    // ClearValue returns the border brush to its style or default value.
                    urlBorder.ClearValue(Border.BorderBrushProperty);
                    urlTextBox.Text        = subPart;
                    baseUrlText.Visibility = Visibility.Visible;
                } else {
                    urlTextBox.Text        = webBrowser.Source.ToString();
                    baseUrlText.Visibility = Visibility.Collapsed;
                }
            }

            // Updated after every navigation, successful or not.
            backButton.IsEnabled    = webBrowser.CanGoBack;
            forwardButton.IsEnabled = webBrowser.CanGoForward;
        }

        private void UrlTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key == System.Windows.Input.Key.Return && PageItem != null) {
                SetSource((baseUrlText.Visibility == Visibility.Visible ? PageItem.BaseUrl : string.Empty) + urlTextBox.Text);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e) {
            webBrowser.GoBack();
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e) {
            webBrowser.GoForward();
        }

        private void BaseUrlText_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Clicking the base label selects the whole address so typing replaces it.
            urlTextBox.SelectAll();
            urlTextBox.Focus();
        }

        private void OnInstallerLinkClicked(object sender, RequestNavigateEventArgs e) {
            // Opens the installer link through the shell, so the system default browser handles
            // it; marking the event handled prevents the Hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
