using System;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;

namespace Selmevex.Core.Component.UI.Interfaces
{
    /// <summary>
    /// The product-structure tree as the panels filter it.
    /// </summary>
    public interface ISelmevexTreeControl
    {
        /// <summary>
        /// Which of the tree's objects are listed; null lists them all. RefreshTreeFilter applies
        /// a change.
        /// </summary>
        Func<ITreeObject, bool> TreeVisibilityFilter { get; set; }

        void RefreshTreeFilter();
    }

    /// <summary>
    /// The tree's older interface: its updates can be held while many changes are made.
    /// </summary>
    public interface ISelmevexTreeControlObsolete
    {
        void PauseUpdates();
        void ResumeUpdates();
    }
}
