/*
 * Pairs a Bitmap with its placement in 3D: a position, plane normal and up vector, each set once
 * by the constructor and exposed through get-only properties.
 */
namespace Selmevex.Core.Framework
{
    using System.Drawing;

    using Selmevex.Core.Framework.Utility.Math;

    public class GdtImage
    {
        public GdtImage(Bitmap bitmap, Vector3d position, Vector3d planeNormal, Vector3d upVector)
        {
            this.Bitmap = bitmap;
            this.Position = position;
            this.PlaneNormal = planeNormal;
            this.UpVector = upVector;
        }

        public Bitmap Bitmap { get; }

        public Vector3d Position { get; }

        public Vector3d PlaneNormal { get; }

        public Vector3d UpVector { get; }
    }
}
