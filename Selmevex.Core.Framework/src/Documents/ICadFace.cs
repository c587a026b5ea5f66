/*
 * Contract for one face of a part, identified by a face pid and owner part id. It carries a
 * geometric signature, an adjacency test, XML round-tripping and several colors: an explicit color
 * with a flag, a real color, the shown color and a per-view override.
 */
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Utility;
using System.Xml;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadFace : IFingerprintable
  {
    int FacePid { get; }
    int OwnerPartId { get; }

    bool HasColorAttribute { get; set; }
    Color4f Color { get; set; }

    CadGeometricSignature GeometricSignature { get; set; }
    #region Realistic Color Display Members
    Color4f RealColor { get; }
    Color4f ShownColor { get; }
    ICadPart OwnerPart { get; set; }
    Color4f ViewOverrideColor { get; set; }
    #endregion Realistic Color Display Members

    bool IsAdjacentTo(ICadFace face);

    /* de-serialization support */
    void ReadXml(XmlReader xmlReader);

    void WriteXml(XmlWriter xmlWriter);
  }
}
