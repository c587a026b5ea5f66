/*
 * Immutable camera description for a view. The public constructor builds a user-defined, top-level
 * view with handle id -1 and a zero-size captured selection box, while the internal constructor
 * takes every field from the caller. The look-at point is derived from position, direction and
 * distance rather than stored.
 */
using System;

namespace Selmevex.CoreSdkApi.Entities
{
    public class SdkView : ISdkView
    {
        /// <summary>
        /// Sets IsUserDefined and IsTopLevel to true, whatever the caller intends.
        /// </summary>
        public SdkView(
            string name,
            bool isPerspective,
            Math.ISdkVertex3D position,
            Math.ISdkVector3D upVector,
            Math.ISdkVector3D viewDirection,
            float targetDistance,
            float windowSize,
            float fieldOfView,
            Math.ISdkPlane3D[] clippingPlanes,
            ISdkEntityHandle[] visibleEntities)
        {
            // Every view made through this constructor gets id -1 with the View entity type, so
            // the handles of all such views compare equal under SdkEntityHandle.Equals.
            Handle = new SdkEntityHandle(-1, Core.Framework.Utility.EntityType.View);
            Name = name;
            IsUserDefined = true;
            IsTopLevel = true;
            IsPerspective = isPerspective;
            Position = position;
            UpVector = upVector;
            ViewDirection = viewDirection;
            TargetDistance = targetDistance;
            WindowSize = windowSize;
            FieldOfView = fieldOfView;
            ClippingPlanes = clippingPlanes;
            // Both corners at the origin give a box whose diagonal size is zero.
            CapturedSelectionBoundingBox = new Math.Sdk3DBoundingBox(
                new Math.SdkVertex3D(0, 0, 0),
                new Math.SdkVertex3D(0, 0, 0));
            VisibleEntities = visibleEntities;
        }

        /// <summary>
        /// Takes the handle, the user-defined and top-level flags and the captured box from the
        /// caller, instead of fixing them as the public constructor does.
        /// </summary>
        internal SdkView(
            ISdkEntityHandle handle,
            string name,
            bool isUserDefined,
            bool isTopLevel,
            bool isPerspective,
            Math.ISdkVertex3D position,
            Math.ISdkVector3D upVector,
            Math.ISdkVector3D viewDirection,
            float targetDistance,
            float windowSize,
            float fieldOfView,
            Math.ISdkPlane3D[] clippingPlanes,
            Math.ISdk3DBoundingBox capturedSelectionBoundingBox,
            ISdkEntityHandle[] visibleEntities)
        {
            Handle = handle;
            Name = name;
            IsUserDefined = isUserDefined;
            IsTopLevel = isTopLevel;
            IsPerspective = isPerspective;
            Position = position;
            UpVector = upVector;
            ViewDirection = viewDirection;
            TargetDistance = targetDistance;
            WindowSize = windowSize;
            FieldOfView = fieldOfView;
            ClippingPlanes = clippingPlanes;
            CapturedSelectionBoundingBox = capturedSelectionBoundingBox;
            VisibleEntities = visibleEntities;
        }

        public ISdkEntityHandle Handle { get; }

        public string Name { get; }

        public bool IsPerspective { get; }

        public Math.ISdkVertex3D Position { get; }

        public Math.ISdkVector3D UpVector { get; }

        public Math.ISdkVector3D ViewDirection { get; }

        public float TargetDistance { get; }

        public float WindowSize { get; }

        public float FieldOfView { get; }

        /// <summary>
        /// Recomputed on each access by moving from Position along ViewDirection scaled by
        /// TargetDistance. For example, a camera at (0, 0, 10) looking along (0, 0, -1) with
        /// distance 10 yields (0, 0, 0).
        /// </summary>
        public Math.ISdkVertex3D LookAtPoint => Position.Add(ViewDirection.Scale(TargetDistance));

        public bool IsUserDefined { get; }

        public bool IsTopLevel { get; }

        public Math.ISdkPlane3D[] ClippingPlanes { get; }

        public Math.ISdk3DBoundingBox CapturedSelectionBoundingBox { get; }

        public Entities.ISdkEntityHandle[] VisibleEntities { get; }
    }
}
