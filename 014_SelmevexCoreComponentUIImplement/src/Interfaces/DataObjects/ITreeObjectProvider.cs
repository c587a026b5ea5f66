using System.Collections.Generic;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// Gives the objects shown in the product-structure tree.
    /// </summary>
    public interface ITreeObjectProvider
    {
        /// <summary>
        /// Ids of the part, GD&amp;T and supplemental geometry occurrences that are shown, wholly
        /// or in part.
        /// </summary>
        IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds();
    }
}
