/*
 * Holds a 3D view's camera, compares cameras, fits the camera to a bounding box and stores it as
 * XML attributes. ViewFitCameraPositionAndTargetDistance moves the camera back along its view
 * direction until the box fits, then calls AdjustCameraToAvoidClipping to set the clip distances.
 * EqualsApparent compares only what changes the picture, and EqualsExact adds the remaining
 * values.
 */
using System;
using System.Globalization;
using System.Xml;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The camera of a 3D view: where it stands, where it looks, its up direction and projection.
    /// In XML the settings are the attributes of the element the caller has just started.
    /// </summary>
    [Serializable]
    public class CameraSettings : ICameraSettings
    {
        private const double Tolerance = 1e-5;

        /// <summary>
        /// By default the camera stands at (0, 0, 1) and looks along −Z, so with a target distance
        /// of 1 the look-at point is the origin.
        /// </summary>
        public CameraSettings()
        {
            Projection = EViewProjectionMode.Perspective;
            Position = new Vector3d(0, 0, 1);
            UpVector = new Vector3d(0, 1, 0);
            ViewDirection = new Vector3d(0, 0, -1);
            TargetDistance = 1;
            ClipX = 0.01f;
            ClipY = 100;
            WindowSize = 1;
            FieldOfView = 45;
        }

        public EViewProjectionMode Projection { get; set; }
        public Vector3d Position { get; set; }
        public Vector3d UpVector { get; set; }
        public Vector3d ViewDirection { get; set; }
        public float TargetDistance { get; set; }

        /// <summary>Near clip distance.</summary>
        public float ClipX { get; set; }

        /// <summary>Far clip distance.</summary>
        public float ClipY { get; set; }

        /// <summary>Height of the visible area for the parallel projection.</summary>
        public float WindowSize { get; set; }

        /// <summary>Vertical field of view in degrees for the perspective projection.</summary>
        public float FieldOfView { get; set; }

        public void CopySettingsFrom(ICameraSettings settings)
        {
            Projection = settings.Projection;
            Position = new Vector3d(settings.Position);
            UpVector = new Vector3d(settings.UpVector);
            ViewDirection = new Vector3d(settings.ViewDirection);
            TargetDistance = settings.TargetDistance;
            ClipX = settings.ClipX;
            ClipY = settings.ClipY;
            WindowSize = settings.WindowSize;
            FieldOfView = settings.FieldOfView;
        }

        public bool Equals(ICameraSettings other)
        {
            // Object equality is the exact comparison, taking every value into account.
            return EqualsExact(other);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ICameraSettings);
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode() ^ (ViewDirection.GetHashCode() * 397);
        }

        public bool EqualsExact(ICameraSettings other)
        {
            // Adds the values EqualsApparent leaves out, whatever the projection.
            return EqualsApparent(other)
                && Near(TargetDistance, other.TargetDistance)
                && Near(ClipX, other.ClipX) && Near(ClipY, other.ClipY)
                && Near(WindowSize, other.WindowSize) && Near(FieldOfView, other.FieldOfView);
        }

        /// <summary>
        /// True when both cameras show the same picture: same projection, place, direction and up
        /// vector, and the same window size (parallel) or field of view (perspective).
        /// </summary>
        public bool EqualsApparent(ICameraSettings other)
        {
            if (other == null)
                return false;
            // Directions are normalized first, so vectors of different length along the same line
            // match. The position is compared with Vector3d's own Equals.
            if (Projection != other.Projection
                || !Position.Equals(other.Position)
                || !ViewDirection.Normalize().Equals(other.ViewDirection.Normalize())
                || !UpVector.Normalize().Equals(other.UpVector.Normalize()))
                return false;
            // Any projection other than Parallel compares the field of view.
            return Projection == EViewProjectionMode.Parallel
                ? Near(WindowSize, other.WindowSize)
                : Near(FieldOfView, other.FieldOfView);
        }

        private static bool Near(float a, float b)
        {
            // Relative within 1e-5 of the larger magnitude, but never tighter than 1e-5 absolute.
            // Example: 100 and 100.0005 differ by 0.0005, which is within 1e-5 × 100 = 0.001, so
            // they count as near.
            return System.Math.Abs(a - b) <= Tolerance * System.Math.Max(1, System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)));
        }

        public void AdjustCameraToAvoidClipping(BBox box)
        {
            Vector3d direction = ViewDirection.Normalize();
            double nearest = double.MaxValue;
            double farthest = double.MinValue;
            foreach (double x in new[] { box.Min.X, box.Max.X })
            foreach (double y in new[] { box.Min.Y, box.Max.Y })
            foreach (double z in new[] { box.Min.Z, box.Max.Z })
            {
                var corner = new Vector3d(x, y, z);
                // Each of the eight box corners is projected onto the view direction, giving its
                // depth in front of the camera; a negative depth means it is behind the camera.
                double distance = corner.Subtract(Position).Dot(direction);
                nearest = System.Math.Min(nearest, distance);
                farthest = System.Math.Max(farthest, distance);
            }

            // The floor keeps a flat box from giving zero depth. Example: corners from depth 10 to
            // 20 give a depth of 10, a near clip of 9.9 and a far clip of 20.1. The camera itself
            // isn't moved.
            double depth = System.Math.Max(farthest - nearest, 1e-6);
            // A little room on both sides, and the near plane stays in front of the camera.
            ClipX = (float)System.Math.Max(nearest - depth * 0.01, depth * 1e-4);
            ClipY = (float)(farthest + depth * 0.01);
        }

        public void ViewFitCameraPositionAndTargetDistance(BBox box)
        {
            Vector3d center = box.Min.MidPoint(box.Max);
            // The box is fitted as its bounding sphere, with half the diagonal as radius.
            double radius = System.Math.Max(box.Min.DistanceBetween(box.Max) / 2, 1e-6);
            // FieldOfView·π/360 is half the angle in radians, and at radius/sin(half angle) the
            // sphere just fits the view. Example: radius 1 and a 60 degree field give sin 30° =
            // 0.5 and a distance of 2. Parallel views stand back twice the radius and get a window
            // twice the radius high.
            double distance = Projection == EViewProjectionMode.Perspective
                ? radius / System.Math.Sin(FieldOfView * System.Math.PI / 360.0)
                : radius * 2;
            if (Projection == EViewProjectionMode.Parallel)
                WindowSize = (float)(radius * 2);

            // The view direction is kept and only the position and target distance change, so the
            // look-at point ends up at the box's centre.
            Position = center.Subtract(ViewDirection.Normalize().Scale(distance));
            TargetDistance = (float)distance;
            AdjustCameraToAvoidClipping(box);
        }

        public Vector3d GetLookAtPoint()
        {
            return Position.Add(ViewDirection.Normalize().Scale(TargetDistance));
        }

        public void Transform(Matrix4x4 transform)
        {
            // Position is mapped as a point, and the two directions go through TransformNormal and
            // are normalized again. TargetDistance isn't changed.
            Position = transform.TransformPosition(Position);
            ViewDirection = transform.TransformNormal(ViewDirection).Normalize();
            UpVector = transform.TransformNormal(UpVector).Normalize();
        }

        /// <summary>
        /// Reads the attributes of the current element. A non-empty element is read to its end
        /// tag, so the reader is left on the end tag or on the empty element itself.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            // Enum.Parse throws on an unknown projection name, and ReadFloat throws on a missing
            // attribute, since float.Parse rejects null.
            Projection = (EViewProjectionMode)Enum.Parse(typeof(EViewProjectionMode), reader.GetAttribute("Projection"));
            Position = new Vector3d(reader.GetAttribute("Position"));
            UpVector = new Vector3d(reader.GetAttribute("UpVector"));
            ViewDirection = new Vector3d(reader.GetAttribute("ViewDirection"));
            TargetDistance = ReadFloat(reader, "TargetDistance");
            ClipX = ReadFloat(reader, "ClipX");
            ClipY = ReadFloat(reader, "ClipY");
            WindowSize = ReadFloat(reader, "WindowSize");
            FieldOfView = ReadFloat(reader, "FieldOfView");

            // Reads past any content and stops at the end tag of the same depth, not at the end
            // tag of a nested element.
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                {
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Attributes only; the caller starts and ends the element. Floats use the round-trip R
            // format in the invariant culture, which ReadFloat parses back.
            writer.WriteAttributeString("Projection", Projection.ToString());
            writer.WriteAttributeString("Position", Position.ToString());
            writer.WriteAttributeString("UpVector", UpVector.ToString());
            writer.WriteAttributeString("ViewDirection", ViewDirection.ToString());
            writer.WriteAttributeString("TargetDistance", TargetDistance.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ClipX", ClipX.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("ClipY", ClipY.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("WindowSize", WindowSize.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteAttributeString("FieldOfView", FieldOfView.ToString("R", CultureInfo.InvariantCulture));
        }

        private static float ReadFloat(XmlReader reader, string name)
        {
            return float.Parse(reader.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
