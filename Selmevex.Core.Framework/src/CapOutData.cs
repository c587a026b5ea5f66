/*
 * Pairs a plane normal with a triangleCoords list of Vector3d that starts empty.
 */
namespace Selmevex.Core.Framework
{
    using System.Collections.Generic;

    using Selmevex.Core.Framework.Utility.Math;

    public class CapOutData
    {
        public CapOutData(Vector3d planeNormal)
        {
            this.planeNormal = planeNormal;
        }

        public Vector3d planeNormal;
        public List<Vector3d> triangleCoords = new System.Collections.Generic.List<Vector3d>();
    }
}
