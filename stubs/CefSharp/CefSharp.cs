// Stand-in for CefSharp, the Chromium browser control (not served): only the members the
// Workstation and its 3D view call. There is no Chromium here, so no page is loaded or shown.
using System;

namespace CefSharp
{
    /// <summary>The browser control as the handlers see it.</summary>
    public interface IWebBrowser
    {
        IBrowser GetBrowser();
    }

    /// <summary>The browser behind the control.</summary>
    public interface IBrowser
    {
        void Reload(bool ignoreCache);
    }

    /// <summary>Kind of key event handed to an IKeyboardHandler.</summary>
    public enum KeyType
    {
        RawKeyDown
    }

    /// <summary>Modifier keys held during a key event.</summary>
    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        ShiftDown = 1,
        ControlDown = 2,
        AltDown = 4
    }

    /// <summary>Gets the keys pressed in the browser, before and after the page sees them.</summary>
    public interface IKeyboardHandler
    {
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode, int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
    }

    /// <summary>Gets what is dragged onto the browser.</summary>
    public interface IDragHandler
    {
        /// <summary>True cancels the drag: the page gets nothing dropped.</summary>
        bool OnDragEnter(IWebBrowser chromiumWebBrowser, IBrowser browser, IDragData dragData, DragOperationsMask mask);
    }

    /// <summary>What is dragged: files, or other data such as text or a link.</summary>
    public interface IDragData
    {
        bool IsFile { get; }
        System.Collections.Generic.IList<string> FileNames { get; }
    }

    /// <summary>The operations a drag allows.</summary>
    [Flags]
    public enum DragOperationsMask : uint
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Move = 16,
        Every = uint.MaxValue
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    /// <summary>Process-wide settings of the browser.</summary>
    public static class CefSharpSettings
    {
        /// <summary>Lets page script call bound .NET objects synchronously.</summary>
        public static bool WcfEnabled { get; set; }
    }

    /// <summary>How the values page script passes to a bound object are converted.</summary>
    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        /// <summary>Binds registered objects before the page asks for them.</summary>
        public bool LegacyBindingEnabled { get; set; }
    }

    /// <summary>The .NET objects page script can call, by the name it knows them under.</summary>
    public class JavascriptObjectRepository
    {
        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>No page script runs here, so nothing calls the object.</summary>
        public void Register(string name, object objectToBind, bool isAsync, BindingOptions options)
        {
        }
    }
}
