using System;

namespace Selmevex.CoreSdkApi.Entities
{
    public interface ISdkView
    {
        ISdkEntityHandle Handle { get; }

        string Name { get; }

        /// <summary>
        /// Indicates whether perspective is enabled.
        /// </summary>
        bool IsPerspective { get; }

        /// <summary>
        /// The position of the camera 
        /// </summary>
        Math.ISdkVertex3D Position { get; }

        /// <summary>
        /// The camera's up vector that orients the view.
        /// </summary>
        Math.ISdkVector3D UpVector { get; }

        /// <summary>
        /// The camera's direction vector. Defines the direction the camera is pointed.
        /// </summary>
        Math.ISdkVector3D ViewDirection { get; }

        /// <summary>
        /// Distance from "Position" to meet the "ViewDirection" vector.
        /// </summary>
        float TargetDistance { get; }

        /// <summary>
        /// Size of the view window at the target.
        /// </summary>
        float WindowSize { get; }

        /// <summary>
        /// Only a FOV of up to ~170deg is supported in this implementation.
        /// </summary>
        float FieldOfView { get; }
        
        /// <summary>
        /// The window of the target (e.g. focus point as the center of the virtual screen).
        /// In world coordinates. This point is specified in world coordinates.
        /// </summary>
        Math.ISdkVertex3D LookAtPoint { get; }

        /// <summary>
        /// Indicates whether the view was created by the user or code.
        /// </summary>
        bool IsUserDefined { get; }

        /// <summary>
        /// Indicates whether the view is a primary view
        /// (in contrast to those used by notes or graphic attentions, for example).
        /// </summary>
        bool IsTopLevel { get; }

        /// <summary>
        /// The up to six clipping planes represent the view frustum. If an object is
        /// not in front of each of these planes it will not be drawn on the screen.
        /// Four clipping planes indicate that an orthogonal view is defined.
        /// Six clipping planes indicate that a perspective view is defined.
        /// Five clipping planes indicate that a cross-section view is defined.
        /// </summary>
        /// <remarks>
        /// The 2d clipping rectangle (for cross-section views) is not exposed here.
        /// </remarks>
        Math.ISdkPlane3D[] ClippingPlanes { get; }

        /// <summary>
        /// A snapshot of the bounding box of the selection set at the time of capture. May be ignored if it has a diagonal size of zero.
        /// </summary>
        Math.ISdk3DBoundingBox CapturedSelectionBoundingBox { get; }

        /// <summary>
        /// Handles of the entities shown in this view.
        /// </summary>
        ISdkEntityHandle[] VisibleEntities { get; }
    }
}
