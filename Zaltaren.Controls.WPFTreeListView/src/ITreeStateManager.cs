using System;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Interface for the class that tracks state of how the tree was saved
    /// </summary>
    public interface ITreeStateManager : IDisposable
    {
        /// <summary>
        /// Stores a value under the key, to be read back by GetViewAttribute.
        /// </summary>
        void AddViewAttribute(string attributeKey, object attributeValue);

        /// <summary>
        /// Returns the value stored under the key.
        /// </summary>
        object GetViewAttribute(string attributeKey);

        /// <summary>
        /// Removes the value stored under the key.
        /// </summary>
        void RemoveViewAttribute(string attributeKey);
    }
}
