// Stand-in for the WPF Chromium browser control of CefSharp (not served). It has no Chromium
// behind it: the control stays empty, and a load (when it is first shown, or a reload) ends at once.
using System;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly IBrowser browser;

        public ChromiumWebBrowser()
        {
            browser = new ReloadingBrowser(this);
            Loaded += OnFirstLoaded;
        }

        /// <summary>
        /// Like Chromium, the control loads its page when it is first shown; the load ends once
        /// the window has finished loading.
        /// </summary>
        private void OnFirstLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Loaded -= OnFirstLoaded;
            Dispatcher.BeginInvoke(new Action(() => browser.Reload(false)));
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public IKeyboardHandler KeyboardHandler { get; set; }
        public IDragHandler DragHandler { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IBrowser GetBrowser()
        {
            return browser;
        }

        private class ReloadingBrowser : IBrowser
        {
            private readonly ChromiumWebBrowser owner;

            public ReloadingBrowser(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            /// <summary>There is no page to fetch, so loading starts and ends at once.</summary>
            public void Reload(bool ignoreCache)
            {
                owner.LoadingStateChanged?.Invoke(owner, new LoadingStateChangedEventArgs(true));
                owner.LoadingStateChanged?.Invoke(owner, new LoadingStateChangedEventArgs(false));
            }
        }
    }
}
