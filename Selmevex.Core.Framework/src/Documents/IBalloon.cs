/*
 * A balloon whose id, owner component and key-characteristic flag are getter-only here. Its text,
 * text height, position, plane normal and up vector can be set.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A balloon with minimal data.
    /// </summary>
    public interface IBalloon
    {
        Guid Id { get; }
        bool IsKeyCharacteristic { get; }
        ICadDagComponent OwnerComponent { get; }

        string Text { get; set; }
        double TextHeightInMeters { get; set; }
        Vector3d Position { get; set; }
        Vector3d PlaneNormal { get; set; }
        Vector3d UpVector { get; set; }
    }
}
