namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Shows and hides the Workstation's panels by name.
    /// </summary>
    public interface ICoreWindowManager
    {
        bool IsWindowHidden(string windowName);
        void ShowWindow(string windowName);
        void HideWindow(string windowName);
    }
}
