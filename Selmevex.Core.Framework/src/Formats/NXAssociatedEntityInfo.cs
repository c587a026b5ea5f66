using System;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Serializable struct to hold the associated entity information like the cad id, entity type of the associated entity and corresponding instance transform.
  /// </summary>
  [DataContract]
  public struct NXAssociatedEntityInfo
  {
    [DataMember]
    public readonly uint pmiId;
    [DataMember]
    public readonly NXEntityType associatedEntityType;
    [DataMember]
    public readonly uint associatedEntityId;
    [DataMember]
    public readonly Utility.Math.Matrix4x4 associatedEntityTransform;
    [DataMember]
    public readonly bool isPrototype;
    [DataMember]
    public readonly Documents.CadDocBreadCrumbPath parentCrumbPath;
    [DataMember]
    public readonly uint ownerBodyId;

    /// <summary>
    /// ownerBodyId defaults to 0 when the caller does not give one.
    /// </summary>
    public NXAssociatedEntityInfo(uint pmiId, NXEntityType associatedEntityType, uint associatedEntityId,
      Utility.Math.Matrix4x4 associatedEntityTransform, bool isPrototype, Documents.CadDocBreadCrumbPath parentCrumbPath, uint ownerBodyId = 0)
    {
      this.pmiId = pmiId;
      this.associatedEntityType = associatedEntityType;
      this.associatedEntityId = associatedEntityId;
      this.associatedEntityTransform = associatedEntityTransform;
      this.isPrototype = isPrototype;
      this.parentCrumbPath = parentCrumbPath;
      this.ownerBodyId = ownerBodyId;
    }

    /// <summary>
    /// Check if the two associated entities are same.
    /// </summary>
    /// <param name="other">the other associated entity to compare it against</param>
    /// <returns>true if both parent entity and associated entity have the same ids</returns>
    public override bool Equals(Object other)
    {
      if (other == null)
      { return false; }

      return other is NXAssociatedEntityInfo && Equals((NXAssociatedEntityInfo)other);
    } // End of Equals

    public bool Equals(NXAssociatedEntityInfo other)
    {
      // isPrototype is not part of the comparison, so two records that differ only in that flag
      // count as equal.
      return other.pmiId == pmiId &&
             other.associatedEntityType == associatedEntityType &&
             other.associatedEntityId == associatedEntityId &&
             other.associatedEntityTransform.Equals(associatedEntityTransform) &&
             other.parentCrumbPath.Equals(parentCrumbPath) &&
             other.ownerBodyId.Equals(ownerBodyId);
    }

    /// <summary>
    ///  Return hashcode for this instance
    /// </summary>
    /// <returns>hash code</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        // The transform is left out of the hash. Records that are equal still hash the same,
        // because the hash uses only fields that Equals also compares.
        var result = pmiId.GetHashCode();
        result = (result * 397) ^ associatedEntityType.GetHashCode();
        result = (result * 397) ^ associatedEntityId.GetHashCode();
        result = (result * 397) ^ parentCrumbPath.GetHashCode();
        result = (result * 397) ^ ownerBodyId.GetHashCode();
        return result;
      }
    } // End of GetHashCode()

  } // End of NXAssociatedEntityInfo
}
