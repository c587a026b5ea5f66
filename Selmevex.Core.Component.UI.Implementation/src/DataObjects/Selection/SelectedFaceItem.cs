using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    /// <summary>
    /// A selected face, on the part occurrence it was picked on. Its entity id is the id of the
    /// face's part, and Pid its persistent id within that part.
    /// </summary>
    public class SelectedFaceItem : SelectedItem
    {
        public SelectedFaceItem(int occurrenceId, ICadFace face) : base(EntityType.Face, face.OwnerPartId)
        {
            ParentOccurrenceId = occurrenceId;
            Pid = face.FacePid;
        }

        public override bool HasFaceInfo => true;
        public override int ParentOccurrenceId { get; }
        public override int Pid { get; }
    }
}
