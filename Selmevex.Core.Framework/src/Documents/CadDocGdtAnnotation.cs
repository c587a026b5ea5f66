/*
 * Models a GD&T annotation owned by a component. It holds the annotation's kind, its source id,
 * its text and tolerance values, optional display geometry in the Qip properties, and a set of
 * associated entity ids. The associations form a duplicate-free list kept in insertion order. The
 * full fingerprint combines the document id, the owner component's fingerprint and the index the
 * owner reports for this annotation. The temporary fingerprint uses only source data and the owner
 * id. Both DeepCopy overloads go through CopyTo, which rebuilds vectors and lists so that the copy
 * holds its own objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A GD&amp;T annotation (PMI) owned by a component, with the entities it is associated with.
    /// </summary>
    [Serializable]
    public class CadDocGdtAnnotation : CadDocDisplayableChild, ICadGdtAnnotation
    {
        /// <summary>
        /// Uniqueness is kept only by AddGdtAssociation; its Contains check is a linear scan, so
        /// adding costs one pass over the list.
        /// </summary>
        private readonly List<CoreEntityId> associations = new List<CoreEntityId>();

        /// <param name="gdtId">The id of the annotation in the source CAD system.</param>
        /// <param name="gdtType">The kind of annotation.</param>
        /// <param name="ownerComponent">The component that owns the annotation; the id comes from its document.</param>
        public CadDocGdtAnnotation(string gdtId, GdtType gdtType, ICadDagComponent ownerComponent)
            : base(ownerComponent)
        {
            SourceCadId = gdtId;
            GdtType = gdtType;
        }

        public override EntityType TypeOfEntity => EntityType.Gdt;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.GdtType;

        /// <summary>
        /// A new fingerprint is built on every read. With no owner component, the owner fingerprint
        /// is null and the index is 0.
        /// </summary>
        public override ICoreFingerprint Fingerprint =>
            new GdtFingerprint(Id, SourceCadId, GdtType, Name, GeometricSignature, OwnerComponent?.Fingerprint, OwnerComponent?.FindIndexOfGeometricSignature(this) ?? 0);

        public GdtType GdtType { get; set; }

        public string SourceCadId { get; private set; }

        #region Associations

        public void AddGdtAssociation(CoreEntityId coreId)
        {
            // A duplicate id, judged by CoreEntityId's Equals, is ignored, so adding the same id
            // twice leaves one entry.
            if (!associations.Contains(coreId))
                associations.Add(coreId);
        }

        public void RemoveGdtAssociation(CoreEntityId coreId)
        {
            // Removing an id that is not in the list does nothing.
            associations.Remove(coreId);
        }

        public void ClearGdtAssociations()
        {
            associations.Clear();
        }

        public int GdtAssociationCount => associations.Count;

        /// <summary>
        /// The live list is returned, so adding or removing associations while a caller enumerates
        /// it makes the enumeration throw.
        /// </summary>
        public IEnumerable<CoreEntityId> GdtAssociations => associations;

        #endregion Associations

        /// <summary>
        /// Unlike Fingerprint, this leaves out the document Id and the owner's fingerprint and uses
        /// only OwnerComponentId.
        /// </summary>
        public ICoreFingerprint TemporaryFingerprint => new TemporaryGdtFingerprint(SourceCadId, GdtType, Name, GeometricSignature, OwnerComponentId);

        public bool IsAnnotation3D => GdtType == GdtType.Annotation3d;

        /// <summary>
        /// Every annotation is cut by the clipping planes of a view.
        /// </summary>
        public bool IsClippable => true;

        public IGdtOrientation Orientation { get; set; }

        /// <summary>
        /// Plain balloons, auto balloons and balloon notes all count as balloons.
        /// </summary>
        public bool IsBalloon => GdtType == GdtType.Balloon || GdtType == GdtType.AutoBalloon || GdtType == GdtType.BalloonNote;

        public double TextHeightInMeters { get; set; }

        public string NominalValue { get; set; }

        public string UpperTolerance { get; set; }

        public string LowerTolerance { get; set; }

        public int NumberOfLines { get; set; }

        #region Conditional values

        public Vector3d QipTextLocation { get; set; }

        public Vector3d QipArrow1Location { get; set; }

        public Vector3d QipArrow2Location { get; set; }

        public Vector3d QipWitness1Location { get; set; }

        public Vector3d QipWitness2Location { get; set; }

        public Vector3d QipZExtLineEnd1 { get; set; }

        public Vector3d QipZExtLineEnd2 { get; set; }

        public Vector3d QipDimensionNormal { get; set; }

        public List<Vector3d[]> QipEnvelope { get; set; }

        public List<string> QipEnvelopeName { get; set; }

        public Vector3d QipSurfaceFinishLocation { get; set; }

        public List<Vector3d> QipSurfaceFinishLeaders { get; set; }

        public DimensionType DimensionType { get; set; }

        public ELengthUnit LengthUnit { get; set; }

        public Guid GroupID { get; set; }

        #endregion Conditional values

        #region Copy

        /// <summary>
        /// A copy owned by the other component, with an id from that component's document. It is
        /// not added to the component.
        /// </summary>
        public ICadGdtAnnotation DeepCopy(ICadDagComponent newOwner)
        {
            // Keeps the source id; the new id comes from the new owner's document, as the
            // constructor states.
            return CopyTo(SourceCadId, newOwner);
        }

        /// <summary>
        /// A copy under a new source id, owned by the same component.
        /// </summary>
        public ICadGdtAnnotation DeepCopy(string gdtSourceId)
        {
            // Keeps the same owner, so the new id comes from that owner's document again.
            return CopyTo(gdtSourceId, OwnerComponent);
        }

        private CadDocGdtAnnotation CopyTo(string sourceCadId, ICadDagComponent owner)
        {
            var copy = new CadDocGdtAnnotation(sourceCadId, GdtType, owner);
            // The display data inherited from the base class is copied before the annotation's own
            // fields.
            CopyDisplayDataTo(copy);
            // Ids go through AddGdtAssociation, so the copy gets its own list with the same ids in
            // the same order.
            foreach (var association in associations)
                copy.AddGdtAssociation(association);
            // The orientation is copied through its own DeepCopy; a null orientation stays null.
            copy.Orientation = Orientation?.DeepCopy();
            copy.TextHeightInMeters = TextHeightInMeters;
            copy.NominalValue = NominalValue;
            copy.UpperTolerance = UpperTolerance;
            copy.LowerTolerance = LowerTolerance;
            copy.NumberOfLines = NumberOfLines;
            copy.QipTextLocation = Copy(QipTextLocation);
            copy.QipArrow1Location = Copy(QipArrow1Location);
            copy.QipArrow2Location = Copy(QipArrow2Location);
            copy.QipWitness1Location = Copy(QipWitness1Location);
            copy.QipWitness2Location = Copy(QipWitness2Location);
            copy.QipZExtLineEnd1 = Copy(QipZExtLineEnd1);
            copy.QipZExtLineEnd2 = Copy(QipZExtLineEnd2);
            copy.QipDimensionNormal = Copy(QipDimensionNormal);
            // Each outline array is rebuilt from copied vectors, so the two annotations never
            // share an array; a null envelope stays null.
            copy.QipEnvelope = QipEnvelope?.Select(outline => outline.Select(Copy).ToArray()).ToList();
            // A new list is enough here because the string elements can be shared.
            copy.QipEnvelopeName = QipEnvelopeName == null ? null : new List<string>(QipEnvelopeName);
            copy.QipSurfaceFinishLocation = Copy(QipSurfaceFinishLocation);
            copy.QipSurfaceFinishLeaders = QipSurfaceFinishLeaders?.Select(Copy).ToList();
            copy.DimensionType = DimensionType;
            copy.LengthUnit = LengthUnit;
            copy.GroupID = GroupID;
            return copy;
        }

        /// <summary>
        /// Keeps null as null and otherwise builds a distinct Vector3d, so the original and the
        /// copy hold different vector objects.
        /// </summary>
        private static Vector3d Copy(Vector3d vector) => vector == null ? null : new Vector3d(vector);

        #endregion Copy
    }
}
