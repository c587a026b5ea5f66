using System.Windows.Forms;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Handles the shortcut keys pressed in a view.
    /// </summary>
    public interface IKeyHandler
    {
        /// <summary>
        /// Runs what the key (with its modifiers) stands for; false when it stands for nothing
        /// that can run now.
        /// </summary>
        bool HandleKeys(Keys keys);

        /// <summary>
        /// Whether the key (with its modifiers) is a shortcut this handler runs.
        /// </summary>
        bool IsKeyHandled(Keys keys);
    }
}
