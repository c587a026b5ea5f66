/*
 * Base for DAG components and instances: a geometric signature, a resettable published name kept
 * beside its original, and an updatable timestamp.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDagBase : ICadEntity
  {
    CadGeometricSignature GeometricSignature { get; set; }

    string PublishedName { get; set; }
    string OriginalPublishedName { get; }
    void ResetPublishedName(string name);

    int Timestamp { get; }
    void UpdateTimestamp();
  }
}
