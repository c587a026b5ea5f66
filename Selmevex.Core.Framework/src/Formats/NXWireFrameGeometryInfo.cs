using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Serializable struct to hold the information about a wire frame geometry type found in the prt file.
  /// </summary>
  [DataContract]
  public struct NXWireFrameGeometryInfo
  {
    [DataMember]
    public readonly NXEntityType nxEntityType;
    [DataMember]
    public readonly double[] points;
    [DataMember]
    public readonly uint cadId;
    [DataMember]
    public readonly uint groupId;
    [DataMember]
    public readonly Dictionary<string, string> cfw;

    /// <summary>
    /// Stores the points array and the cfw dictionary as given, without copying them.
    /// </summary>
    public NXWireFrameGeometryInfo(uint groupId, uint cadId, double[] points, NXEntityType nxEntityType, Dictionary<string, string> cfw)
    {
      this.groupId = groupId;
      this.cadId = cadId;
      this.points = points;
      this.nxEntityType = nxEntityType;
      this.cfw = cfw;
    } // End of NXWireFrameGeometryInfo()
  } // End of NXWireFrameGeometryInfo
}
