/*
 * The selection is the keys of the view's placement map that are occurrences. OfType drops keys of
 * any other type, and an empty map selects nothing.
 */
using System.Linq;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Workstation.LegacyCommands
{
    /// <summary>
    /// Selects the occurrences the view moves.
    /// </summary>
    public class SelectAllPlacedOccurrencesInViewCommand : ViewCommand
    {
        public SelectAllPlacedOccurrencesInViewCommand() : base("SelectAllPlacedOccurrencesInView", "Select Placed Occurrences")
        {
            AddSelectionInput();
        }

        public override void Execute(object commandParameter)
        {
            SelectInView(view => view.GetPlacement().Select(p => p.Key).OfType<ICadOccurrence>());
        }
    }
}
