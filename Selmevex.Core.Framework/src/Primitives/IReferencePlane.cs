/*
 * Declares a copyable plane given by three settable Vector3d points: an origin and two corners.
 */
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives
{
    public interface IReferencePlane
    {
        Vector3d Origin { get; set; }
        Vector3d LowerRight { get; set; }
        Vector3d UpperLeft { get; set; }

        IReferencePlane Copy();
    }
}
