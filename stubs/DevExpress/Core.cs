// Stand-in for DevExpress.Xpf.Core (not served): only the window size extension the Workstation calls.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public static class WindowExtensions
    {
        public static void SetSize(this Window window, Size size)
        {
            window.Width = size.Width;
            window.Height = size.Height;
        }
    }
}
