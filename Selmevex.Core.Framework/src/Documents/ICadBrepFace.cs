/*
 * Adds fingerprinting and the id of an owning sharable brep to the face contract.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadBrepFace : ICadFace, IFingerprintable
  {
    int OwnerSharableBrepId { get; }
  }
}
