/*
 * Contract for a solid body: a displayable child that also exposes its mesh, its faces with lookup
 * by face pid, the owning component id, a shallow copy and a dominant color.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadBody : ICadDisplayableChild
  {
    PartMesh GetMesh();
    void SetMesh(PartMesh mesh2);
    int OwnerComponentId { get; }
    IEnumerable<ICadFace> GetFaces();
    ICadFace FindFaceByPid(int facePid);
    ICadBody ShallowCopy();
    Color4f DominantColor { get; }
  }
}
