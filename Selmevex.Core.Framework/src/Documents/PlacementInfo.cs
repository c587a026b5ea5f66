/*
 * Holds four transform matrices, a placement and a coordinate system plus a separate pair for
 * animation, and supports deep copying, filling in null matrices, and value equality. The
 * parameterless constructor leaves every matrix null, so callers that build or load an instance
 * that way can call FillInMissingInformation before reading the properties.
 */
using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <remarks>
    /// DO NOT CHANGE the serialization XML unless you have a migration strategy that supports this change and handles migration from older versions of the object.
    /// </remarks>
    [Serializable]
    public class PlacementInfo
    {
        private Matrix4x4 placement;
        private Matrix4x4 coordinateSystem;
        private Matrix4x4 animationPlacement;
        private Matrix4x4 animationCoordinateSystem;

        public PlacementInfo(Matrix4x4 placement, Matrix4x4 coordinateSystem, Matrix4x4 animationPlacement, Matrix4x4 animationCoordinateSystem)
        {
            this.placement = placement;
            this.animationCoordinateSystem = animationCoordinateSystem;
            this.animationPlacement = animationPlacement;
            this.coordinateSystem = coordinateSystem;
        }

        /// <summary>
        /// Leaves all four matrices null, which is why FillInMissingInformation, Equals and
        /// GetHashCode all tolerate null fields.
        /// </summary>
        public PlacementInfo()
        {
        }

        public Matrix4x4 Placement { get => placement; set => placement = value; }
        public Matrix4x4 CoordinateSystem { get => coordinateSystem; set => coordinateSystem = value; }

        public Matrix4x4 AnimationPlacement { get => animationPlacement; set => animationPlacement = value; }
        public Matrix4x4 AnimationCoordinateSystem { get => animationCoordinateSystem; set => animationCoordinateSystem = value; }

        public PlacementInfo DeepCopy()
        {
            // Each field goes through Matrix4x4's matrix-taking constructor, so the result holds
            // four newly created Matrix4x4 objects rather than references to this instance's
            // fields.
            return new PlacementInfo(new Matrix4x4(placement), new Matrix4x4(coordinateSystem), new Matrix4x4(animationPlacement), new Matrix4x4(animationCoordinateSystem));
        }

        /// <summary>
        /// Replaces only the null matrices with a newly constructed Matrix4x4 and leaves the others
        /// untouched, so a second call changes nothing.
        /// </summary>
        public void FillInMissingInformation()
        {
            if (placement == null)
            {
                placement = new Matrix4x4();
            }

            if (coordinateSystem == null)
            {
                coordinateSystem = new Matrix4x4();
            }

            if (animationPlacement == null)
            {
                animationPlacement = new Matrix4x4();
            }

            if (animationCoordinateSystem == null)
            {
                animationCoordinateSystem = new Matrix4x4();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type comparison is used instead of an is test, so an instance of a derived
            // class never compares equal to a PlacementInfo.
            if (obj.GetType() != typeof(PlacementInfo))
            {
                return false;
            }
            return Equals((PlacementInfo)obj);
        }

        public bool Equals(PlacementInfo other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The two-argument static object.Equals treats two nulls in the same slot as equal and
            // otherwise defers to Matrix4x4's own Equals.
            return Equals(other.placement, placement) && Equals(other.coordinateSystem, coordinateSystem) && Equals(other.animationPlacement, animationPlacement) && Equals(other.animationCoordinateSystem, animationCoordinateSystem);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null matrix contributes 0, and unchecked lets the multiplications wrap. For
                // example, hashes 1, 2, 0 and 0 give 397 ^ 2 = 399, then 158403, then 62885991.
                int result = (placement != null ? placement.GetHashCode() : 0);
                result = (result * 397) ^ (coordinateSystem != null ? coordinateSystem.GetHashCode() : 0);
                result = (result * 397) ^ (animationPlacement != null ? animationPlacement.GetHashCode() : 0);
                result = (result * 397) ^ (animationCoordinateSystem != null ? animationCoordinateSystem.GetHashCode() : 0);
                return result;
            }
        }
    }
}
