using System;
using System.Windows;
using Selmevex.Core.Component.Render.Implementation.Toolkits;

namespace Selmevex.Core.Workstation
{
    /// <summary>
    /// The Workstation's start: the user's preferences, and the main window with its 3D view on
    /// screen, run by a WPF application until it is closed.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var preferences = new CoreIdePreferences();
            new Application().Run(new MainWindow(preferences, Browser.Type.IdeMain));
        }
    }
}
