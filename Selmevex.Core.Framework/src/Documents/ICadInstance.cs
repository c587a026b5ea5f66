/*
 * Contract for an instance that places a referenced component, an assembly or a part, inside a
 * container assembly with a transform. The original referenced entity and original transform are
 * kept beside the current ones. It lists its component occurrences and owner assembly source CAD
 * id trails, and can be shallow or deep copied into another document.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadInstance : ICadDagBase
  {
    uint? SourceCadId { get; set; }

    ICadAssembly ReferencedAssembly { get; }
    ICadPart ReferencedPart { get; }

    ICadDagComponent ReferencedEntity { get; set; }
    ICadDagComponent OriginalReferencedEntity { get; set; }
    void SetTransform(Matrix4x4 transform);

    Matrix4x4 Transform { get; }
    Matrix4x4 OriginalTransform { get; }

    IEnumerable<ICadComponentOccurrence> InstanceOccurrences { get; }

    bool IsDeleted { get; set; }

    IEnumerable<SourceCadIdTrail> OwnerAssemblyTrails { get; }
    ICadAssembly ContainerAssembly { get; set; }

    ICadInstance ShallowCopy(ICadDocument inOwnerDocument);
    ICadInstance DeepCopy(ICadDocument inOwnerDocument);
    void AddOwnerAssemblyTrails(IEnumerable<SourceCadIdTrail> trails);
  }
}
