/*
 * Models one face of a part: its pid, its colour state and its geometric signature, which it reads
 * from and writes to XML attributes. The colour resolves in layers. A view override wins, then the
 * face's own colour when the flag is set, then the owner part's default colour, then the global
 * default. ReadXml and WriteXml use the same four attribute names with the invariant culture, so a
 * written face reads back. The owner part is not written and has to be set through OwnerPart.
 * Subclasses supply the fingerprint.
 */
using System;
using System.Globalization;
using System.Xml;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A face of a part, identified within the part by its pid.
    /// </summary>
    [Serializable]
    public abstract class CadDocFace : ICadFace
    {
        protected CadDocFace(ICadPart ownerPart, int facePid, CadGeometricSignature geometricSignature, bool hasColorAttribute, Color4f color)
        {
            OwnerPart = ownerPart;
            FacePid = facePid;
            // A null signature becomes an empty one, so WriteXml and readers of the property get
            // an object when the caller passes none.
            GeometricSignature = geometricSignature ?? new CadGeometricSignature();
            HasColorAttribute = hasColorAttribute;
            Color = color;
        }

        public int FacePid { get; private set; }

        /// <summary>
        /// Gives -1 when the face has no owner part.
        /// </summary>
        public int OwnerPartId => OwnerPart?.Id ?? -1;

        public bool HasColorAttribute { get; set; }

        public Color4f Color { get; set; }

        public CadGeometricSignature GeometricSignature { get; set; }

        /// <summary>
        /// The face's own colour when it has one, otherwise the part's default colour.
        /// </summary>
        public Color4f RealColor => HasColorAttribute && Color != null ? Color : OwnerPart?.DefaultColor ?? Color4f.DefaultColor;

        /// <summary>
        /// Example: with no override and HasColorAttribute false, the shown colour is the owner
        /// part's DefaultColor, or Color4f.DefaultColor when there is no owner.
        /// </summary>
        public Color4f ShownColor => ViewOverrideColor ?? RealColor;

        public ICadPart OwnerPart { get; set; }

        public Color4f ViewOverrideColor { get; set; }

        /// <summary>
        /// Face adjacency is not recorded in this document.
        /// </summary>
        public bool IsAdjacentTo(ICadFace face)
        {
            throw new NotSupportedException("Face adjacency is not recorded in this document.");
        }

        public int PrimaryId => FacePid;

        public abstract ICoreFingerprint Fingerprint { get; }

        public void ReadXml(XmlReader xmlReader)
        {
            // All four attributes must be present; int.Parse, bool.Parse and uint.Parse throw on a
            // missing attribute.
            FacePid = int.Parse(xmlReader.GetAttribute("Pid"), CultureInfo.InvariantCulture);
            HasColorAttribute = bool.Parse(xmlReader.GetAttribute("HasColor"));
            // Color is always assigned, even when HasColor is false. Because WriteXml writes the
            // default colour for a null Color, a round trip never yields a null Color.
            Color = new Color4f(uint.Parse(xmlReader.GetAttribute("Color"), CultureInfo.InvariantCulture));
            GeometricSignature = new CadGeometricSignature();
            GeometricSignature.FromString(xmlReader.GetAttribute("Signature"));
        }

        public void WriteXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteAttributeString("Pid", FacePid.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("HasColor", HasColorAttribute.ToString(CultureInfo.InvariantCulture));
            // The colour is stored as its packed unsigned value; a null colour is written as the
            // default colour's value.
            xmlWriter.WriteAttributeString("Color", (Color ?? Color4f.DefaultColor).ToUint32().ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("Signature", GeometricSignature.ToString());
        }
    }
}
