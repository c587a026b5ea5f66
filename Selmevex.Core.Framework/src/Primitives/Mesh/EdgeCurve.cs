using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.Mesh {
  /// <summary>
  /// "original edge"
  /// defines the properties of a discrete curve in 3d space.
  /// used for knife edges, construction edges, etc.
  /// </summary>
  [Serializable]
  public class EdgeCurve {
    public EdgeCurve() {
      this.EdgePositionIndices = new List<int>();
    }

    /// <summary>
    /// the Id of the knife edge.  Used for identifying a knife edge in GUI.
    /// </summary>
    public int EdgePid { get; set; }

    /// <summary>
    /// The ordered list of positions that define the curve.
    /// </summary>
    public List<int> EdgePositionIndices { get; }

    public void ReadXml(XmlReader reader) {
      // Expects the whole element text as space-separated integers; ReadElementString advances
      // past the element.
      var text = reader.ReadElementString();
      var vals = text.Split(' ');
      foreach (var val in vals) {
        if (val.Length > 0) {
          // Parses with the current culture, while WriteXml uses invariant culture; a bad token
          // throws.
          EdgePositionIndices.Add(Int32.Parse(val));
        }
      }
    }

    public void WriteXml(XmlWriter writer) {
      // Writes only the index text with single spaces, not an enclosing element; the caller opens
      // and closes it.
      for (int i = 0; i < EdgePositionIndices.Count; ++i) {
        var index = EdgePositionIndices[i];
        writer.WriteString(index.ToString(CultureInfo.InvariantCulture));
        if (i < EdgePositionIndices.Count - 1) {
          writer.WriteString(" ");
        }
      }
    }

    public EdgeCurve Copy() {
      var copy = new EdgeCurve {
        EdgePid = this.EdgePid
      };

      // Copies the indices into a new list so the copy and the original can change independently.
      foreach (var pt in EdgePositionIndices) {
        copy.EdgePositionIndices.Add(pt);
      }

      return copy;
    }
  }
}
