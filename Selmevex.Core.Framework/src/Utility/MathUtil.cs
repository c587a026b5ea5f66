using System;
using System.Runtime.ConstrainedExecution;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Utility
{
    public static class MathUtil
    {
        /// <summary>
        /// This method returns the angle between two vectors in degrees
        /// </summary>
        /// <param name="a"> The first vector</param>
        /// <param name="b">The second vector</param>
        public static double Angle(Vector3d a, Vector3d b)
        {
            double la = System.Math.Sqrt(a.X * a.X + a.Y * a.Y + a.Z * a.Z);
            double lb = System.Math.Sqrt(b.X * b.X + b.Y * b.Y + b.Z * b.Z);

            if (la == 0 || lb == 0)
            { 
                return 0;
            }

            double aDotB = (a.X * b.X + a.Y * b.Y + a.Z * b.Z)
                            / (la * lb);

            // Rounding can push the cosine slightly beyond the range -1..1, where Acos returns
            // NaN, so values near the bounds are clamped.
            if (aDotB > .99999999)
            {
                aDotB = 1;
            }

            if (aDotB < -0.99999999)
            {
                aDotB = -1;
            }

            // Atan(1) * 4 is pi, so this converts radians to degrees; a cosine of 0 gives 90.
            return System.Math.Acos(aDotB) * (180.0 / (System.Math.Atan(1.0) * 4.0));
        }

        /// <summary>
        /// This method returns the angle at p1 between the vectors from p1 to p0 and from p1 to p2, in degrees
        /// </summary>
        public static double Angle(Vector3d p0, Vector3d p1, Vector3d p2)
        {
            // Both vectors start at p1, so the result is the interior angle at p1, from 0 to 180.
            Vector3d vectorA = new Vector3d(p0.X - p1.X, p0.Y - p1.Y, p0.Z - p1.Z);
            Vector3d vectorB = new Vector3d(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            return Angle(vectorA, vectorB);
        }

        /// <summary>
        /// This method returns the distance between two points
        /// </summary>
        public static double Length(Vector3d p0, Vector3d p1)
        {
            double distX = p1.X - p0.X;
            double distY = p1.Y - p0.Y;
            double distZ = p1.Z - p0.Z;

            // For p0 (0,0,0) and p1 (3,4,0) this gives 5.
            return System.Math.Sqrt(distX * distX + distY * distY + distZ * distZ);
        }
    }
}
