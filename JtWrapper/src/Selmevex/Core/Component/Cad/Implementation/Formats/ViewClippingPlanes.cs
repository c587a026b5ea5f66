using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    /// <summary>
    /// The clipping planes of a view, in the order they were added.
    /// </summary>
    public class ViewClippingPlanes : List<ViewClippingPlane> {
    }

    /// <summary>
    /// A clipping plane: a point on it and its normal.
    /// </summary>
    public class ViewClippingPlane {
        public Vector3d point;
        public Vector3d normal;

        public ViewClippingPlane(Vector3d point, Vector3d normal) {
            this.point = point;
            this.normal = normal;
        }
    }
}
