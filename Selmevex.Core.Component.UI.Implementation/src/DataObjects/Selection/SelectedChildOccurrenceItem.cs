using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    /// <summary>
    /// A selected occurrence that belongs to another occurrence: a GD&amp;T, supplemental geometry
    /// or overlay text box occurrence on its owner, or an occurrence picked together with others.
    /// </summary>
    public class SelectedChildOccurrenceItem : SelectedItem
    {
        public SelectedChildOccurrenceItem(EntityType typeOfEntity, int parentOccurrenceId, int entityId) : base(typeOfEntity, entityId)
        {
            ParentOccurrenceId = parentOccurrenceId;
        }

        public override int ParentOccurrenceId { get; }
    }
}
