using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Provides a method for launching the help url, while checking to see if there are any adobe pdf readers installed, so the user can in fact view the help documents.
    /// </summary>
    public static class HelpLauncher
    {
        /// <summary>
        /// Shows the help pdf, if there is a pdf viewer (adobe acrobat) installed.
        /// </summary>
        /// <param name="helpFilePath">The path to the help file.</param>
        public static void ShowHelp(string helpFilePath)
        {
            // The presence of the .pdf OpenWithList key under HKEY_CLASSES_ROOT is taken as proof
            // that a viewer exists. The key is opened read-only and never closed.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(".pdf\\OpenWithList");

            if (key == null)
            {
                // Nothing is launched when no viewer is registered; the user only sees this
                // message.
                MessageBox.Show("A PDF viewer could not be found on this computer. Please install Adobe PDF Reader to view help documents.");
            }
            else
            {
                // Starting with the file path as FileName relies on shell execution (the .NET
                // Framework default) to open the file with its associated application. A missing
                // file throws from Start.
                Process p = new Process();
                p.StartInfo.FileName = helpFilePath;
                // No Exited event is raised, and the launched viewer is neither waited on nor
                // tracked.
                p.EnableRaisingEvents = false;
                p.Start();
            }
        }
    }
}
