/*
 * Declares a face made of triangle strips, with a settable pid, a color and a color flag. A face
 * can be copied, copied with flipped normals, and tested for adjacency given its mesh.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public interface ITriStripFace
    {
        List<TriStrip> StripData { get; }
        int FacePid { get; set; }
        bool HasColorAttribute { get; set; }
        Color4f Color { get; set; }
        ITriStripFace Copy();
        ITriStripFace CopyWithFlippedNormals();
        bool IsAdjacentTo(ITriStripFace triStripFace, IPartMesh mesh);
    }
}
