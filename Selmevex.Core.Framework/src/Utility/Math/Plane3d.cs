/*
 * Plane held as a point on it and a normal, both mutable Vector3d references, with projection,
 * on-plane tests and a text form. ToString writes the point's three numbers and then the normal's,
 * which is the six-number layout FromString reads back. Tests use the normal as stored, so results
 * scale with its length unless it is unit length.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Selmevex.Core.Framework.Utility.Math
{
    [Serializable]
    public class Plane3d
    {

        private const double tol = 1e-10;

        public Plane3d()
        {
            PointOnPlane = new Vector3d(0, 0, 0);
            NormalVector = new Vector3d(0, 0, 0);
        }

        /// <summary>
        /// Keeps the given references, so later changes to point or normal move this plane; the
        /// copy constructor copies instead.
        /// </summary>
        public Plane3d(Vector3d point, Vector3d normal)
        {
            PointOnPlane = point;
            NormalVector = normal;
        }

        public Plane3d(Plane3d inOther)
        {
            PointOnPlane = new Vector3d(inOther.PointOnPlane);
            NormalVector = new Vector3d(inOther.NormalVector);
        }

        public Plane3d(string inString)
        {
            FromString(inString);
        }

        public Vector3d PointOnPlane { get; set; }

        public Vector3d NormalVector { get; set; }

        public Plane3d(Vector3d p1, Vector3d p2, Vector3d p3)
        {
            // Construct a plane containing three points.
            PointOnPlane = new Vector3d(p1);
            NormalVector = new Vector3d(0, 0, 0);

            // Points (0,0,0), (1,0,0) and (1,1,0) give (1,0,0) × (0,1,0) = (0,0,1). Collinear or
            // repeated points give a cross product no longer than tol, and the normal then stays
            // zero.
            var v = new Vector3d(p1, p2).Cross(new Vector3d(p2, p3));
            if (v.Length() > tol)
            {
                NormalVector.Set(v.NormalizeInPlace());
            }
        }

        public void Set(Vector3d inPointOnPlane, Vector3d inNormalVector)
        {
            // Change the plane definition.
            PointOnPlane = inPointOnPlane;
            NormalVector = inNormalVector;
        }

        public void Set(Vector3d inPointOnPlane1, Vector3d inPointOnPlane2, Vector3d inPointOnPlane3)
        {
            // Construct a plane containing three points.
            PointOnPlane = inPointOnPlane1;

            // Here v1 = p1 - p2 and v2 = p1 - p3, so points (0,0,0), (1,0,0) and (0,1,0) give
            // normal (0,0,1).
            var v1 = new Vector3d(inPointOnPlane2, inPointOnPlane1);
            var v2 = new Vector3d(inPointOnPlane3, inPointOnPlane1);
            NormalVector = v1.Cross(v2).Normalize();
        }

        public override bool Equals(object obj)
        {
            // Equality operator.
            var plane3d = obj as Plane3d;
            if (plane3d == null)
            {
                return false;
            }
            // Opposite normals make planes unequal, since normals are compared componentwise
            // within 1e-6.
            return IsPointOnPlane(plane3d.PointOnPlane) && NormalVector.Equals(plane3d.NormalVector);
        }

        public override int GetHashCode()
        {
            return PointOnPlane.GetHashCode() ^ NormalVector.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", PointOnPlane, NormalVector);
        }

        public void FromString(string inString)
        {
            var strs = inString.Split(' ');
            // Any unparsable piece throws; fewer than six numbers leave both properties as they
            // were.
            var doubles = strs.Select(d => Convert.ToDouble(d, CultureInfo.InvariantCulture)).ToArray();

            if (doubles.Length < 6)
            {
                return;
            }

            PointOnPlane = new Vector3d(doubles[0], doubles[1], doubles[2]);
            NormalVector = new Vector3d(doubles[3], doubles[4], doubles[5]);
        }

        public double ProjectPointOntoPlane(Vector3d pt, out Vector3d projPt)
        {
            // Return the signed distance from this plane to point pt.  In addition, return
            // the projection of the point onto the plane (projPt).

            var t1 = -NormalVector.Dot(pt.Subtract(PointOnPlane));
            var d = NormalVector.Dot(NormalVector);
            // With point (0,0,0), normal (0,0,2) and pt (0,0,5): t = -10/4 = -2.5 and projPt =
            // (0,0,0). So t is the multiple of the normal that reaches the plane, and it equals
            // minus the offset only for a unit normal.
            var t = t1 / d;
            projPt = pt.ScaleAndAdd(NormalVector, t);
            return t;
        }

        public bool IsPointOnPlane(Vector3d v)
        {
            // Tests if a point is on the plane.
            var d = v.Subtract(PointOnPlane).Dot(NormalVector);
            return System.Math.Abs(d) < 1E-06;
        }

    }
}
