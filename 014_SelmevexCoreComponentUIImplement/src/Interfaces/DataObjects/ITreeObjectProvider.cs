namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Gives the objects shown in the product-structure tree.
    /// </summary>
    public interface ITreeObjectProvider
    {
    }
}
