using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The box of the cross-section tool: its extent and, for each of its six planes (min X, max X,
    /// min Y, max Y, min Z, max Z), whether that plane clips.
    /// </summary>
    [Serializable]
    public class BoxClippingPlaneInfo
    {
        public BBox box = new BBox();

        public bool[] enabled = new bool[6];
    }
}
