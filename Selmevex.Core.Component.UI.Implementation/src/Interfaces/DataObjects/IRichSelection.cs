using System.Collections.Generic;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    /// <summary>
    /// The selection together with the entities of the product and recipe that its items stand
    /// for.
    /// </summary>
    public interface IRichSelection : IBasicSelection
    {
        IEnumerable<ICadComponentOccurrence> GetComponentOccurrences();
        IEnumerable<ICadGdtOccurrence> GetGdtOccurrences();
        IEnumerable<int> GetEntityIds(EntityType filter);

        /// <summary>
        /// The recipe query whose action is selected, or null.
        /// </summary>
        IQueryCmdArgs SelectedRecipeQuery { get; }

        /// <summary>
        /// Replaces the selection with the given occurrences.
        /// </summary>
        void MakeCurrentSelection(IEnumerable<ICadOccurrence> occurrences);
    }
}
