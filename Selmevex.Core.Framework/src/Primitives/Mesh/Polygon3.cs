using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// Utility class for use when loading from string encodings  
  /// </summary>
  public class Polygon3 {
    /// <summary>
    /// Always three entries; the arrays are fixed at length 3 and indexed 0 to 2 everywhere.
    /// </summary>
    public Coords3f[] point = new Coords3f[3];
    public Coords3f[] normal = new Coords3f[3];

    public Polygon3 DeepCopy() {
      var c = new Polygon3();
      for (int i = 0; i < 3; ++i) {
        // Copies component by component so the copy shares no array with the source.
        c.point[i].x = point[i].x;
        c.point[i].y = point[i].y;
        c.point[i].z = point[i].z;

        c.normal[i].x = normal[i].x;
        c.normal[i].y = normal[i].y;
        c.normal[i].z = normal[i].z;
      }
      return c;
    }

    /// <summary>
    /// Quick serialization of a Polygon3 to a string encoding. 
    /// </summary>
    /// <returns>it's just floats joined by spaces</returns>
    public override string ToString() {
      var sb = new StringBuilder();
      foreach( var val in this.ToFloats() ) {
        // Invariant culture keeps the decimal point a dot, so FromString can read it back on any
        // locale.
        sb.AppendFormat(CultureInfo.InvariantCulture, "{0} ", val);
      }
      if (sb.Length > 0) {
        // Drops the single trailing space added after the last value.
        sb.Remove(sb.Length - 1, 1);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Quick deserialization from a string encoding.
    /// </summary>
    /// <param name="inString">FromStringd with spaces between floats. Must be 18 floats</param>
    public void FromString(string inString) {
      var values = new List<float>();
      // Empty pieces from repeated spaces are skipped, so "1  2" yields two values.
      foreach (var val in inString.Split(' ')) {
        if (val.Length > 0) {
          // A non-numeric piece makes Convert.ToSingle throw.
          values.Add(Convert.ToSingle(val, CultureInfo.InvariantCulture));
        }
      }
      this.FromFloats(values);
    }

    /// <summary>
    /// Quick deserialization from a string encoding. Mostly used by primitives for interoperability.
    /// </summary>
    /// <param name="inValues">Must be 18 floats</param>
    public void FromFloats(List<float> inValues) {
      // Exactly 18 values: three vertices, each with a position and a normal of three components.
      if (inValues.Count != 18) {
        throw new ArgumentException("Expected 18 doubles, got " + inValues.Count);
      }

      // Layout per vertex is position x,y,z then normal x,y,z, matching ToFloats.
      this.point[0].x = inValues[0];
      this.point[0].y = inValues[1];
      this.point[0].z = inValues[2];

      this.normal[0].x = inValues[3];
      this.normal[0].y = inValues[4];
      this.normal[0].z = inValues[5];

      this.point[1].x = inValues[6];
      this.point[1].y = inValues[7];
      this.point[1].z = inValues[8];

      this.normal[1].x = inValues[9];
      this.normal[1].y = inValues[10];
      this.normal[1].z = inValues[11];

      this.point[2].x = inValues[12];
      this.point[2].y = inValues[13];
      this.point[2].z = inValues[14];

      this.normal[2].x = inValues[15];
      this.normal[2].y = inValues[16];
      this.normal[2].z = inValues[17];
    }

    /// <returns>list of 18 floats</returns>
    public List<float> ToFloats() {
      var list = new List<float>();
      // Order must stay in step with FromFloats, or a round trip swaps positions and normals.
      for (int pointIndex = 0; pointIndex < 3; pointIndex++) {
        list.Add(this.point[pointIndex].x);
        list.Add(this.point[pointIndex].y);
        list.Add(this.point[pointIndex].z);
        list.Add(this.normal[pointIndex].x);
        list.Add(this.normal[pointIndex].y);
        list.Add(this.normal[pointIndex].z);
      }
      return list;
    }
  }
}
