/*
 * Holds the layout state of one 3D annotation, keyed by occurrenceId: plane orientation,
 * leader-line end, box bounds, text location and last manual resize width.
 */
namespace Selmevex.Core.Framework
{
    using Selmevex.Core.Framework.Utility.Math;

    public class Annotation3dLayoutData
    {
        public int occurrenceId;
        public Vector3d planeNormal;
        public Vector3d upDirection;
        public Vector3d leaderLineEndLocation;
        public Vector2d boxBounds;
        public float lastManualResizeWidth;
        public Vector3d textLocation;
        public bool forceBoxSize;
    }
}
