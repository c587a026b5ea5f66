using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    /// <summary>
    /// A selected entity that is not a face, such as an occurrence picked in the 3D view.
    /// </summary>
    public class SelectedItem : ISelectedItem
    {
        public SelectedItem(EntityType typeOfEntity, int entityId)
        {
            TypeOfEntity = typeOfEntity;
            EntityId = entityId;
        }

        public int EntityId { get; }
        public EntityType TypeOfEntity { get; }
        public virtual bool HasFaceInfo => false;
        public virtual int ParentOccurrenceId => -1;
        public virtual int Pid => -1;
    }
}
