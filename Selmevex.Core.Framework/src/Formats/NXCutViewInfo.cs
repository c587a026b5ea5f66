using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Structure to hold cut view information like name of the view, pmi ids of pmis this view was created wiht and its origin, orientation.
  /// </summary>
  [DataContract]
  public struct NXCutViewInfo
  {
    [DataMember]
    public readonly string viewName;
    [DataMember]
    public readonly List<uint> pmiIds;
    [DataMember]
    public readonly Vector3d origin;
    [DataMember]
    public readonly Matrix4x4 orientation;
    [DataMember]
    public readonly double windowSize;

    public NXCutViewInfo(string viewName, IEnumerable<uint> pmiIds, Vector3d origin, Matrix4x4 orientation, double windowSize)
    {
      this.viewName = viewName;
      // Makes a copy of the ids so that changes to the caller's collection do not reach this view.
      // A null collection becomes an empty list.
      this.pmiIds = pmiIds == null? new List<uint>() : new List<uint>(pmiIds);
      this.origin = origin;
      this.orientation = orientation;
      this.windowSize = windowSize;
    } // End of NXCutViewInfo() constructor
  } // End of NXCutViewInfo
} // End of namespace
