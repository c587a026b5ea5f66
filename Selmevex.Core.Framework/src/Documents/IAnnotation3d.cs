/*
 * A 3D text annotation: its text, font, colors, alignment and bounds width, and the plane it lies
 * in, given by normal and up direction. It also has a leader line with an end location and color,
 * and owner and target occurrences referred to by fingerprint. Four TextBoxVertex values hold a
 * text box, with ForceBoxSize beside them. It supports equality, deep copy, and XML writing that
 * takes an IFingerprintCatalog.
 */
using System;
using System.Xml;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;

namespace Selmevex.Core.Framework.Documents
{
    public interface IAnnotation3d : IEquatable<IAnnotation3d>
    {
        string PublishedName { get; set; }

        string AnnotationText { get; set; }
        float TextHeightInMeters { get; set; }
        Color TextColor { get; set; }
        bool HasFillColor { get; set; }
        Color FillColor { get; set; }
        bool HasBorderColor { get; set; }
        Color BorderColor { get; set; }

        Vector3d AnnotationPlaneNormal { get; set; }
        Vector3d AnnotationPlaneUpDirection { get; set; }
        ICoreFingerprint OwnerComponent { get; set; }
        ICoreFingerprint TargetOccurrence { get; set; }
        Vector3d TargetOccurrenceCentroid { get; set; }
        double TargetOccurrenceAmount { get; set; }

        Font Font { get; set; }
        Vector3d TextLocation { get; set; }
        TextHorizontalAlignment HorizontalAlignment { get; set; }
        float TextBoundsWidth { get; set; }
        float OutlineWidth { get; set; }
        TextVerticalAlignment VerticalAlignment { get; set; }

        Vector3d LeaderLineEndLocation { get; set; }
        Color LeaderLineColor { get; set; }

        /// <summary>
        /// Has no getter, so layout data can be set but never read back through this interface.
        /// </summary>
        Annotation3dLayoutData LayoutData { set; }

        IAnnotation3d DeepCopy();
        Vector3d TextBoxVertex0 { get; set; }
        Vector3d TextBoxVertex1 { get; set; }
        Vector3d TextBoxVertex2 { get; set; }
        Vector3d TextBoxVertex3 { get; set; }
        bool ForceBoxSize { get; set; }

        void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog);
    }
}
