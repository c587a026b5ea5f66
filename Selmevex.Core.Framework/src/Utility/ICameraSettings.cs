/*
 * Camera state for a 3D view: projection, position, up vector, view direction, target distance,
 * clip and window sizes and field of view, all settable. It also offers copying and exact or
 * apparent equality. It can fit or adjust itself to a bounding box, give its look-at point, and be
 * moved by a 4x4 matrix.
 */
using System;

namespace Selmevex.Core.Framework.Utility
{
    public interface ICameraSettings : IEquatable<ICameraSettings>
    {
        EViewProjectionMode Projection { get; set; }
        Selmevex.Core.Framework.Utility.Math.Vector3d Position { get; set; }
        Selmevex.Core.Framework.Utility.Math.Vector3d UpVector { get; set; }
        Selmevex.Core.Framework.Utility.Math.Vector3d ViewDirection { get; set; }
        float TargetDistance { get; set; }
        float ClipX { get; set; }
        float ClipY { get; set; }
        float WindowSize { get; set; }
        float FieldOfView { get; set; }

        void CopySettingsFrom(ICameraSettings settings);

        bool EqualsExact(ICameraSettings other);
        bool EqualsApparent(ICameraSettings other);

        void AdjustCameraToAvoidClipping(Selmevex.Core.Framework.Utility.Math.BBox box);
        void ViewFitCameraPositionAndTargetDistance(Selmevex.Core.Framework.Utility.Math.BBox box);

        Selmevex.Core.Framework.Utility.Math.Vector3d GetLookAtPoint();
        void Transform(Selmevex.Core.Framework.Utility.Math.Matrix4x4 transform);
    }
}
