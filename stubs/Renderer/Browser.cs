// Stand-in for the renderer component's browser hosts (Selmevex.Core.Component.Render.Implementation),
// which are not here. The real ones run the 3D view's page in Chromium, on screen or in an external
// process; these load no page: script calls do nothing and queries answer null.
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using CefSharp.Wpf;
using Selmevex.Core.Framework;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// A browser that hosts the 3D view's page.
    /// </summary>
    public abstract class Browser : IBrowserRenderer
    {
        /// <summary>
        /// Where the page runs. The Workstation names the kinds after its uses: its main window
        /// shows the page on screen, its tests drive it in an external process.
        /// </summary>
        public enum Type
        {
            ON_SCREEN,
            EXTERNAL_PROCESS,
            IdeMain = ON_SCREEN,
            IdeTest = EXTERNAL_PROCESS
        }

        public readonly Type BrowserType;

        protected Browser(Type browserType)
        {
            BrowserType = browserType;
        }

        /// <summary>
        /// Turns a point of the page, in CSS pixels, into device pixels.
        /// </summary>
        public Tuple<int, int> GetScreenCoordinate(int x, int y, double devicePixelRatio)
        {
            return new Tuple<int, int>((int)Math.Round(x * devicePixelRatio), (int)Math.Round(y * devicePixelRatio));
        }

        public void ShowContextMenu(ContextMenuStrip contextMenu, int x, int y)
        {
            contextMenu.Show(x, y);
        }

        /// <summary>There is no Chromium, so there are no developer tools to show.</summary>
        public void ShowDevTools(bool inExternalWindow) { }

        public bool BrowserIsReady() { return false; }
        public virtual void FocusRenderer() { }
        public void AddDataMemoryStream(string filename, MemoryStream memoryStream) { }
        public void Javascript(string function, params object[] args) { }
        public object JavascriptQuery(string function, params object[] args) { return null; }
        public object JavascriptSync(string function, params object[] args) { return null; }
        public object InnerCall(string fstring, bool needReturn, bool needPromise, bool noWait) { return null; }
    }

    /// <summary>
    /// The browser shown in the Workstation's 3D view panel.
    /// </summary>
    public class BrowserOnScreen : Browser
    {
        public readonly ChromiumWebBrowser browser = new ChromiumWebBrowser();

        public BrowserOnScreen(Grid gridControl) : base(Type.ON_SCREEN)
        {
            gridControl.Children.Add(browser);
        }

        public override void FocusRenderer()
        {
            browser.Focus();
        }
    }

    /// <summary>
    /// The one browser that runs in an external process for tests.
    /// </summary>
    public class BrowserExternalProcess : Browser
    {
        public static BrowserExternalProcess Instance { get; } = new BrowserExternalProcess();

        private BrowserExternalProcess() : base(Type.EXTERNAL_PROCESS) { }
    }
}
