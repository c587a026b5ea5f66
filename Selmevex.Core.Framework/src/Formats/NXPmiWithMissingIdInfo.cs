using System.Linq;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Used to hold information about pmis that NX interference explorer detected to have intersecting body but the ids of
  /// pmis intersecting their bodies received from NX pmi iterator do not include the ids of all pmis this body is intersecting
  /// with.
  /// </summary>
  [DataContract]
  public struct NXPmiWithMissingIdInfo
  {
    [DataMember]
    public readonly uint pmiId;
    [DataMember]
    public readonly int pmiIndex;

    /// <summary>
    /// Pairs the id of a pmi with its index position.
    /// </summary>
    public NXPmiWithMissingIdInfo(uint pmiId, int pmiIndex)
    {
      this.pmiId = pmiId;
      this.pmiIndex = pmiIndex;
    }
  } // End of NXPmiWithMissingIdInfo
}
