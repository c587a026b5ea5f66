/*
 * Holds a GDT plane normal and up direction, and can deep-copy itself.
 */
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    public interface IGdtOrientation
    {
        Vector3d PlaneNormal { get; set; }
        Vector3d PlaneUpDirection { get; set; }

        IGdtOrientation DeepCopy();
    }
}
