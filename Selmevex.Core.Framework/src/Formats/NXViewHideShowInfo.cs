using Selmevex.Core.Framework.Documents;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// A class to hold information about NX Component/Body/Body Instance group that is hidden/shown for a view.
  /// </summary>
  [DataContract]
  public struct NXViewHideShowInfo
  {
    [DataMember]
    public readonly NXEntityType visibleEntityType;

    [DataMember]
    public readonly CadDocBreadCrumbPath parentCrumbPath;

    [DataMember]
    public readonly uint visibleGroupId;

    [DataMember]
    public readonly HashSet<uint> visibleEntityIds;

    /// <summary>
    /// Each group starts with a single visible entity. AddToGroup adds more to the same set.
    /// </summary>
    public NXViewHideShowInfo(uint groupId, uint visibleEntityId, CadDocBreadCrumbPath parentCrumbPath, NXEntityType visibleEntityType)
    {
      visibleGroupId = groupId;
      visibleEntityIds = new HashSet<uint> { visibleEntityId };
      this.parentCrumbPath = parentCrumbPath;
      this.visibleEntityType = visibleEntityType;
    }

    /// <summary>
    /// Check if two groups are the same keeping in mind that the visibleEntityIds hash should also match.
    /// </summary>
    /// <param name="other">the other group to compare it against</param>
    /// <returns>true if both group have same visible entities, same parent crumb path and are of the same entity type</returns>
    public override bool Equals(Object other)
    {
      if (other == null)
      { return false; }

      return other is NXViewHideShowInfo && Equals((NXViewHideShowInfo)other);
    } // End of Equals

    public bool Equals(NXViewHideShowInfo other)
    {
      // The visible entity sets are compared by content, so two groups are equal when they hold the
      // same entity ids, even if the sets are different objects.
      return other.visibleGroupId.Equals(visibleGroupId) && other.visibleEntityIds.SetEquals(visibleEntityIds) &&
        other.parentCrumbPath.Equals(parentCrumbPath) && other.visibleEntityType.Equals(visibleEntityType);
    }

    /// <summary>
    ///  Return hashcode for this instance
    /// </summary>
    /// <returns>hash code</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        // The visible entity set is left out of the hash, which keeps the hash the same while
        // AddToGroup grows the set.
        var result = visibleGroupId.GetHashCode();
        result = (result * 397) ^ parentCrumbPath.GetHashCode();
        result = (result * 397) ^ visibleEntityType.GetHashCode();
        return result;
      }
    } // End of GetHashCode()

    /// <summary>
    /// Add another visible entity to the hide show group.
    /// </summary>
    /// <param name="entityId">The cad id of the entity that is to be added to the group.</param>
    public void AddToGroup(uint entityId)
    {
      // The struct holds a reference to the set, so every copy of this struct sees an entity added
      // here.
      visibleEntityIds.Add(entityId);
    }
  } // End of NXViewHideShowInfo
}
