/*
 * Coordinate system made of an origin plus an X and a Z Axis; no Y axis is stored. The
 * parameterless constructor leaves all three null, and Equals and GetHashCode call into each part.
 * FromString rebuilds the system from nine invariant-culture numbers and anchors both axes at the
 * new origin.
 */
using System;
using System.Linq;
using System.Globalization;

namespace Selmevex.Core.Framework.Utility.Math
{
  [Serializable]
  public class CoordSys3d
  {
    public CoordSys3d()
    {
    }

    public CoordSys3d(Vector3d inOrigin, Axis inXAxis, Axis inZAxis)
    {
      Origin = inOrigin;
      XAxis = inXAxis;
      ZAxis = inZAxis;
    }

    public CoordSys3d(CoordSys3d inOther)
    {
      // The Axis objects are shared with inOther, not cloned, so changing an axis's points through
      // one system also changes it in the other.
      Origin = inOther.Origin;
      XAxis = inOther.XAxis;
      ZAxis = inOther.ZAxis;
    }

    public CoordSys3d(string inString)
    {
      FromString(inString);
    }

    public Vector3d Origin { get; set; }

    public Axis XAxis { get; set; }

    public Axis ZAxis { get; set; }

    public override bool Equals(object obj)
    {
      if (!(obj is CoordSys3d other)) return false;
      return Origin.Equals(other.Origin) && XAxis.Equals(other.XAxis) && ZAxis.Equals(other.ZAxis);
    }

    public override int GetHashCode()
    {
      // ReSharper disable once NonReadonlyMemberInGetHashCode
      return Origin.GetHashCode() ^ XAxis.GetHashCode() ^ ZAxis.GetHashCode();
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", Origin, XAxis, ZAxis);
    }

    public void FromString(string inString)
    {
      var splitSpace = inString.Split(' ');
      var values = splitSpace.Select(d => Convert.ToDouble(d, CultureInfo.InvariantCulture)).ToArray();

      // Fewer than nine numbers leaves the system unchanged. Otherwise values 0–2 set the origin,
      // and values 3–5 and 6–8 become the end points of the X and Z axes, both starting at that
      // origin.
      if (values.Length < 9)
        return;

      Origin = new Vector3d(values[0], values[1], values[2]);
      XAxis = new Axis(Origin, new Vector3d(values[3], values[4], values[5]));
      ZAxis = new Axis(Origin, new Vector3d(values[6], values[7], values[8]));
    }
  }
}
