/*
 * Defines a text box with rich text, a width, a published name and an owner component fingerprint.
 * Its box, leader-line, border and background settings are all held as strings. Its leader line
 * runs from a flag-guarded 3D anchor point to a 2D end point. It can be compared for equality and
 * writes itself to XML with a fingerprint catalog.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using System;
using System.Xml;

namespace Selmevex.Core.Framework.Documents
{
    public interface IOverlayTextBox : IEquatable<IOverlayTextBox>
    {
        string PublishedName { get; set; }
        ICoreFingerprint OwnerComponent { get; set; }

        string TextBoxBoxType { get; set; }

        string TextBoxLeaderLineType { get; set; }

        string TextBoxBorderWidth { get; set; }

        string TextBoxBorderColor { get; set; }

        string TextBoxBackgroundColor { get; set; }

        bool HasLeaderLine3dAnchorPoint { get; set; }

        Vector3d LeaderLine3dAnchorPoint { get; set; }

        Vector2d LeaderLineEnd { get; set; }

        float TextBoxWidth { get; set; }

        string RichText { get; set; }

        void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog);
    }
}
