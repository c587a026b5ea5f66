using System;
using System.Linq;

namespace Selmevex.Core.Framework.Utility.Math
{
    /// <summary>
    /// Point3d adds tolerant equality and point arithmetic; members named InPlace change this
    /// instance and return it so calls can be chained, while the others return a new point.
    /// </summary>
    [Serializable]
    public class Point3d : CoordsXYZ
    {
        /// <summary>
        /// Returns a zero Point3d (0,0,0).
        /// </summary>
        public static Point3d Zero { get { return new Point3d(0.0, 0.0, 0.0); } }

        public Point3d(double x, double y, double z)
        {
            Set(x, y, z);
        }

        public Point3d()
        {
            // Assigned right to left, so all three coordinates end up 0.
            Z = Y = X = 0.0;
        }

        public Point3d(Point3d other)
        {
            Set(other);
        }

        public Point3d(string text)
        {
            FromString(text);
        }

        public void Set(Point3d other)
        {
            Set(other.X, other.Y, other.Z);
        }

        public Vector3d AsVector3d()
        {
            return new Vector3d(X, Y, Z);
        }

        public Point3d AddInPlace(Vector3d vector)
        {
            X += vector.X;
            Y += vector.Y;
            Z += vector.Z;
            return this;
        }

        /// <summary>
        /// Adding `vector` to `this`. Returns the resulting Point3d.
        /// Does not update this Point3d.
        /// </summary>
        public Point3d Add(Vector3d vector)
        {
            // Works on a copy, so the caller's point is left unchanged.
            return new Point3d(X, Y, Z).AddInPlace(vector);
        }

        public Point3d SubtractInPlace(Vector3d vector)
        {
            X -= vector.X;
            Y -= vector.Y;
            Z -= vector.Z;
            return this;
        }

        /// <summary>
        /// Subtracts `vector` from `this`. Returns the resulting Point3d.
        /// </summary>
        public Point3d Subtract(Vector3d vector)
        {
            return new Point3d(X, Y, Z).SubtractInPlace(vector);
        }

        public Vector3d Subtract(Point3d other)
        {
            return new Vector3d(X - other.X, Y - other.Y, Z - other.Z);
        }

        /// <summary>
        /// Return a new Point3d scaled of `this`.
        /// </summary>
        public Point3d Scale(double scale)
        {
            return new Point3d(X * scale, Y * scale, Z * scale);
        }

        public Point3d ScaleInPlace(double scale)
        {
            X *= scale;
            Y *= scale;
            Z *= scale;
            return this;
        }

        /// <summary>
        /// Get the distance between `this` and the given Point3d.
        /// </summary>
        public double DistanceBetween(Point3d other)
        {
            Vector3d differenceVector = other.AsVector3d();
            differenceVector.SubtractInPlace(AsVector3d());
            return differenceVector.Length();
        }

        /// <summary>
        /// Returns the midpoint between `this` and the given Point3d.
        /// </summary>
        public Point3d MidPoint(Point3d other)
        {
            return new Point3d((X + other.X) * 0.5, (Y + other.Y) * 0.5, (Z + other.Z) * 0.5);
        }

        /// <summary>
        /// Returns a Point3d that represents the projection of the current point onto a line defined by linePt and lineDir.
        /// </summary>
        public Point3d ProjectOntoLine(Point3d linePt, Vector3d lineDir)
        {
            // A zero-length lineDir cannot be normalized; the result then depends on Normalize and
            // may not be well behaved.
            Vector3d nLineDir = lineDir.Normalize();
            // Converts this point into the offset from linePt, which is then projected onto the
            // unit direction.
            Vector3d ptDiff = Subtract(linePt.AsVector3d()).AsVector3d();
            Vector3d projVec = nLineDir.Scale(nLineDir.Dot(ptDiff));
            return linePt.Add(projVec);
        }

        /// <summary>
        /// A time of 0 gives start and 1 gives end; values outside that range extrapolate along the
        /// line, for example a time of 2 from (0,0,0) to (1,0,0) gives (2,0,0).
        /// </summary>
        public static Point3d LerpPoint(Point3d start, Point3d end, double time)
        {
            Vector3d lerpVector = end.AsVector3d().Subtract(start.AsVector3d());
            // ScaleInPlace is applied to the temporary difference vector, so neither input point
            // is changed.
            return start.Add(lerpVector.ScaleInPlace(time));
        }

        /// <summary>
        /// Unlike Equals(object), this overload treats points within 1E-6 as equal, so the two can
        /// disagree, and GetHashCode only agrees with the exact form.
        /// </summary>
        public bool Equals(Point3d other)
        {
            if (other == null)
                return false;

            // The reference check short-circuits before any distance is computed.
            if (this == other) return true;

            // the two vertices are within Constants::Epsilon distance of each other
            return DistanceBetween(other) < 1E-6;
        }

    }
}
