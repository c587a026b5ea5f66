/*
 * Stores geometry attached to a component. This is either a list of datums (planes, axes, points
 * and coordinate systems) or b-rep curve bytes with a polyline used for drawing. Datums are copied
 * on the way in and on the way out, so callers never share vectors or matrices with the stored
 * data. No datum records its kind, so a reader must already know which kind sits at an index. The
 * getters read Points or CoordinateSystem at that position whatever was stored there. Two
 * fingerprints are built on demand, and DeepCopy produces an independent duplicate for another
 * owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Datum planes, axes, points and coordinate systems, or curve data, attached to a component.
    /// Datums are kept in the order they were created and read back by that index.
    /// </summary>
    [Serializable]
    public class CadDocSupplementalGeometry : CadDocDisplayableChild, ICadSupplementalGeometry
    {
        private readonly List<Datum> datums = new List<Datum>();
        private byte[] brepCurveData;

        public CadDocSupplementalGeometry(string supplementalGeometryId, SupplementalGeometryType supplementalGeometryType, ICadDagComponent ownerComponent)
            : base(ownerComponent)
        {
            SourceCadId = supplementalGeometryId;
            SupplementalGeometryType = supplementalGeometryType;
        }

        public override EntityType TypeOfEntity => EntityType.SupplementalGeometry;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.SupplementalGeometryType;

        public override ICoreFingerprint Fingerprint =>
            new SupplementalGeometryFingerprint(Id, SourceCadId, SupplementalGeometryType, Name, GeometricSignature, OwnerComponent?.Fingerprint, OwnerComponent?.FindIndexOfGeometricSignature(this) ?? 0);

        public ICoreFingerprint TemporaryFingerprint =>
            new TemporarySupplementalGeometryFingerprint(SourceCadId, SupplementalGeometryType, Name, GeometricSignature, OwnerComponentId);

        public SupplementalGeometryType SupplementalGeometryType { get; private set; }

        public string SourceCadId { get; private set; }

        public int SectionCapPartOccurrenceId { get; set; }

        public bool IsGeneratedCap => SupplementalGeometryType == SupplementalGeometryType.SectionCap;

        public bool IsLeftHandDatumCoordinateSystem { get; set; }

        #region Datums

        public void CreateDatumPlane(Vector3d[] points4)
        {
            // Every point is copied, so later changes to the caller's vectors do not alter the
            // datum; the array length is not checked against four.
            datums.Add(new Datum { Points = points4.Select(p => new Vector3d(p)).ToArray() });
        }

        public void CreateDatumAxis(Vector3d p1, Vector3d p2)
        {
            datums.Add(new Datum { Points = new[] { new Vector3d(p1), new Vector3d(p2) } });
        }

        public void CreateDatumAxis(Vector3d p1, Vector3d p2, Color4f axisColor, LineFont lineFont, float lineWidth, bool fixedsize)
        {
            // Only this overload sets colour, line font, width and fixed size; the two-point
            // overload leaves them at their defaults.
            datums.Add(new Datum { Points = new[] { new Vector3d(p1), new Vector3d(p2) }, Color = axisColor, LineFont = lineFont, LineWidth = lineWidth, FixedSize = fixedsize });
        }

        public void CreateDatumPoint(Vector3d p1)
        {
            datums.Add(new Datum { Points = new[] { new Vector3d(p1) } });
        }

        public void CreateDatumCoordinateSystem(Matrix4x4 transform, bool rightHand)
        {
            datums.Add(new Datum { CoordinateSystem = new Matrix4x4(transform) });
            // The handedness flag belongs to the whole geometry, so the last coordinate system
            // added decides it for all of them.
            IsLeftHandDatumCoordinateSystem = !rightHand;
        }

        public void CreateReferenceGeometry()
        {
            // Only the type changes; no datum or curve data is created.
            SupplementalGeometryType = SupplementalGeometryType.ReferenceGeometry;
        }

        public int DatumCount => datums.Count;

        public void GetDatumPlane(int index, out Vector3d[] points4)
        {
            // Throws when the index is out of range, or when the datum there is a coordinate
            // system, whose Points is null.
            points4 = datums[index].Points.Select(p => new Vector3d(p)).ToArray();
        }

        public void GetDatumAxis(int index, out Vector3d p1, out Vector3d p2)
        {
            // A point datum holds a single point, so reading it as an axis fails on Points[1].
            p1 = new Vector3d(datums[index].Points[0]);
            p2 = new Vector3d(datums[index].Points[1]);
        }

        public void GetDatumPoint(int index, out Vector3d p1)
        {
            p1 = new Vector3d(datums[index].Points[0]);
        }

        public void GetDatumCoordinateSystem(int index, out Matrix4x4 coordinateSystem)
        {
            coordinateSystem = new Matrix4x4(datums[index].CoordinateSystem);
        }

        #endregion Datums

        /// <summary>
        /// The polyline becomes the drawing of this geometry; geometry created without a type
        /// becomes b-rep curve geometry.
        /// </summary>
        public void CreateBrepCurveData(byte[] brepData, Primitives.Primitives polylineData)
        {
            // The byte array is stored as given, not copied, and GetBrepCurveData returns that
            // same array.
            brepCurveData = brepData;
            VisualRepresentation = polylineData;
            // A type that was already set, such as ReferenceGeometry, is kept; only Unknown
            // becomes BrepCurve.
            if (SupplementalGeometryType == SupplementalGeometryType.Unknown)
                SupplementalGeometryType = SupplementalGeometryType.BrepCurve;
        }

        public byte[] GetBrepCurveData() => brepCurveData;

        /// <summary>
        /// A copy owned by the other component (not added to it); the id is kept only on request.
        /// </summary>
        public ICadSupplementalGeometry DeepCopy(ICadDagComponent newOwner, bool keepOriginalId)
        {
            // The copy points at newOwner but is not added to it, so the caller must do that.
            // Without keepOriginalId the copy keeps the Id its constructor gave it.
            var copy = new CadDocSupplementalGeometry(SourceCadId, SupplementalGeometryType, newOwner);
            if (keepOriginalId)
                copy.KeepId(Id);
            CopyDisplayDataTo(copy);
            // Datums are copied one by one, and the curve bytes are cloned with ToArray, so the
            // copy shares no arrays with this object.
            copy.datums.AddRange(datums.Select(d => d.Copy()));
            copy.brepCurveData = brepCurveData?.ToArray();
            copy.SectionCapPartOccurrenceId = SectionCapPartOccurrenceId;
            copy.IsLeftHandDatumCoordinateSystem = IsLeftHandDatumCoordinateSystem;
            return copy;
        }

        [Serializable]
        private class Datum
        {
            public Vector3d[] Points { get; set; }
            public Matrix4x4 CoordinateSystem { get; set; }
            public Color4f Color { get; set; }
            public LineFont LineFont { get; set; }
            public float LineWidth { get; set; }
            public bool FixedSize { get; set; }

            public Datum Copy()
            {
                return new Datum
                {
                    Points = Points?.Select(p => new Vector3d(p)).ToArray(),
                    CoordinateSystem = CoordinateSystem == null ? null : new Matrix4x4(CoordinateSystem),
                    Color = Color,
                    LineFont = LineFont,
                    LineWidth = LineWidth,
                    FixedSize = FixedSize
                };
            }
        }
    }
}
