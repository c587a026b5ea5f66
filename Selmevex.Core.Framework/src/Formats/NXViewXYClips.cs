using System;
using System.Runtime.Serialization;
namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// Serializable struct to hold the dimensions of clipping plane along x and y for a cut view.
  /// </summary>
  [DataContract]
  public struct NXViewXYClips
  {
    [DataMember]
    public readonly string viewName;

    [DataMember]
    public readonly double xClip;

    [DataMember]
    public readonly double yClip;

    /// <summary>
    /// The clip values are stored exactly as passed in.
    /// </summary>
    public NXViewXYClips(string viewName, double xClp, double yClp)
    {
      this.viewName = viewName;
      this.xClip = xClp;
      this.yClip = yClp;
    }
  } // end of NXViewXYClips struct
}
