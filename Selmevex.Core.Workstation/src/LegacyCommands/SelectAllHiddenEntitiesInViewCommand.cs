/*
 * Walks the whole subtree of the product's root occurrence and keeps each occurrence that is not
 * deleted, that the view hides, and that has no parent or a parent the view does not hide.
 */
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Selects what the view hides: each hidden occurrence whose parent is not hidden as a whole.
    /// </summary>
    public class SelectAllHiddenEntitiesInViewCommand : ViewCommand
    {
        public SelectAllHiddenEntitiesInViewCommand() : base("SelectAllHiddenEntitiesInView", "Select Hidden Entities")
        {
            AddSelectionInput();
        }

        public override void Execute(object commandParameter)
        {
            var root = Document.GetProduct().RootOccurrence;
            // With no root occurrence, the null-conditional call yields null and ?? turns it into
            // an empty selection. The parent test keeps only the top of each hidden branch, so a
            // hidden assembly is selected once rather than with all its descendants.
            SelectInView(view => root?.GetSubtreeOccurrences()
                                     .Where(o => !o.IsDeleted && view.GetVisibility(o) == EHideFlag.Hidden &&
                                                 (o.Parent == null || view.GetVisibility(o.Parent) != EHideFlag.Hidden))
                                 ?? Enumerable.Empty<ICadOccurrence>());
        }
    }
}
