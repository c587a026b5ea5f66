using System;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// A class to hold custom name corresponding to a cad entity (which can be either the assembly occurrence or the proxy).
  /// </summary>
  [DataContract]
  public struct NXCustomNameInfo
  {
    [DataMember]
    public readonly uint cadId;

    [DataMember]
    public readonly string nxCustomName;

    [DataMember]
    public readonly NXEntityType nxEntityType;

    public NXCustomNameInfo(uint cadId, string nxCustomName, NXEntityType associatedEntityType)
    {
      this.cadId = cadId;
      this.nxCustomName = nxCustomName;
      nxEntityType = associatedEntityType;
    }

    /// <summary>
    /// Check if two records are the same (to avoid sending them more than once to core)
    /// </summary>
    /// <param name="other">the other group to compare it against</param>
    /// <returns>true if both entity type and the name match</returns>
    public override bool Equals(Object other)
    {
      if (other == null)
      { return false; }

      return other is NXCustomNameInfo && Equals((NXCustomNameInfo)other);
    } // End of Equals

    public bool Equals(NXCustomNameInfo other)
    {
      // The string comparison is by value.
      return other.cadId == cadId && other.nxCustomName == nxCustomName && other.nxEntityType == nxEntityType;
    }

    /// <summary>
    ///  Return hashcode for this instance
    /// </summary>
    /// <returns>hash code</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        var result = cadId.GetHashCode();
        result = (result * 397) ^ nxEntityType.GetHashCode();
        // Throws NullReferenceException when nxCustomName is null.
        result = (result * 397) ^ nxCustomName.GetHashCode();
        return result;
      }
    } // End of GetHashCode()
  } // End of NXCustomNameInfo
}
