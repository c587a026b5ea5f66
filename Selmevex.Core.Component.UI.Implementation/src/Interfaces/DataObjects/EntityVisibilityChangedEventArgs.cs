using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// The entities whose visibility the view changed, with their new state, and whether it
    /// changed while a view was being applied.
    /// </summary>
    public class EntityVisibilityChangedEventArgs : EventArgs
    {
        public EntityVisibilityChangedEventArgs(Dictionary<int, EHideFlag> affectedIds, bool changingView)
        {
            AffectedIds = affectedIds;
            ChangingView = changingView;
        }

        public Dictionary<int, EHideFlag> AffectedIds { get; }
        public bool ChangingView { get; }
    }
}
