using Selmevex.Core.Framework.Utility.Math;
using System;

namespace Selmevex.Core.Framework.Utility.CustomEventArgs
{
    /// <summary>
    /// Serializable, so stored values depend on member order. Add new members at the end.
    /// </summary>
    [Serializable]
    public enum DocUpdateType
    {
        /// <summary>
        /// The default value, zero, is Unspecified.
        /// </summary>
        Unspecified,
        TransformModified,
        DeleteStateChanged,
        NameChanged,
        ColorChanged,
        BoundingBoxChanged,
        VisualGeometryChanged,
        FaceRemoval,
        FaceColorChanged,
        FlashingChanged,
        ViewColorChanged,
        // Appended for the NX format: a part's mesh was replaced, and only a coordinate frame moved.
        ReplaceFacets,
        UpdateCoordframeOnly
    }
}
