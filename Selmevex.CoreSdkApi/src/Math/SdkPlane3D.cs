/*
 * Represents a plane by a point on it and a normal vector, with equality and hashing built from
 * those two parts.
 */
using System;
using System.Globalization;

namespace Selmevex.CoreSdkApi.Math
{
    public class SdkPlane3D : ISdkPlane3D
    {
        public SdkPlane3D(ISdkVertex3D point, ISdkVector3D normal)
        {
            PointOnPlane = point;
            NormalVector = normal;
        }

        public ISdkVertex3D PointOnPlane { get; }

        public ISdkVector3D NormalVector { get; }

        public override bool Equals(object obj)
        {
            // Any ISdkPlane3D implementation can compare equal, not only this class, provided both
            // the point and the normal are equal by their own Equals.
            if (!(obj is ISdkPlane3D other))
            {
                return false;
            }

            return PointOnPlane.Equals(other.PointOnPlane) && NormalVector.Equals(other.NormalVector);
        }

        public override int GetHashCode()
        {
            // The two part hashes are XORed, so planes that are equal under Equals get the same
            // hash.
            return PointOnPlane.GetHashCode() ^ NormalVector.GetHashCode();
        }

        public override string ToString()
        {
            // The point and the normal are joined by a single space, with the invariant culture
            // passed to the format call.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", PointOnPlane, NormalVector);
        }
    }
}
