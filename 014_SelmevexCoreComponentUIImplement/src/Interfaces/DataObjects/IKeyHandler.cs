namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Handles the shortcut keys pressed in a view.
    /// </summary>
    public interface IKeyHandler
    {
    }
}
