/*
 * Holds the child entities a part or assembly definition owns (GDT annotations, overlay text
 * boxes, supplemental geometry and named views) in ordered lists without repeats, and looks them
 * up by id, fingerprint and geometric signature. Occurrences are not stored here; they are asked
 * of the owner product on each read, so use counts always reflect the product as it is now.
 * Children joins the four lists, subclasses may extend it, and ContainsId and
 * FindIndexOfGeometricSignature read through it. A bounding box starts from the subclass's content
 * box and, unless only geometry is asked for, grows by the visual boxes of annotations and
 * supplemental geometry that are not deleted. AddToBoundingBox then moves that box into a parent's
 * space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part or assembly definition with the annotations, supplemental geometry and views it owns.
    /// </summary>
    [Serializable]
    public abstract class CadDocDagComponent : CadDocDagBase, ICadDagComponent
    {
        /// <summary>
        /// Each list keeps insertion order, and the Add methods hold an item in it at most once
        /// (checked by List.Contains, i.e. Equals). That order matters to
        /// FindIndexOfGeometricSignature and to the first-match lookups.
        /// </summary>
        private readonly List<ICadGdtAnnotation> gdts = new List<ICadGdtAnnotation>();
        private readonly List<ICadOverlayTextBox> overlayTextBoxes = new List<ICadOverlayTextBox>();
        private readonly List<ICadSupplementalGeometry> supplementalGeometry = new List<ICadSupplementalGeometry>();
        private readonly List<INamedView> views = new List<INamedView>();
        /// <summary>
        /// Filled through AddSourceCadIdTrail or through the list that SourceCadIdTrails exposes.
        /// </summary>
        private readonly List<SourceCadIdTrail> sourceCadIdTrails = new List<SourceCadIdTrail>();

        protected CadDocDagComponent(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
        }

        #region Occurrences

        /// <summary>
        /// Asked of the owner product on every read, filtered by this component's Id. With no owner
        /// document or no product the sequence is empty, never null.
        /// </summary>
        public IEnumerable<ICadComponentOccurrence> Occurrences =>
            OwnerProduct?.GetOccurrencesForEntity(Id) ?? Enumerable.Empty<ICadComponentOccurrence>();

        /// <summary>
        /// Counts every occurrence, deleted ones included, and runs the product query again on each
        /// read.
        /// </summary>
        public int UseCount => Occurrences.Count();

        /// <summary>
        /// Same query as UseCount but skips occurrences marked deleted. Three occurrences with one
        /// deleted give UseCount 3 and PostDeleteUseCount 2.
        /// </summary>
        public int PostDeleteUseCount => Occurrences.Count(o => !o.IsDeleted);

        /// <summary>
        /// PostDeleteUseCount is counted on every read, so nothing is cached.
        /// </summary>
        public void InvalidatePostDeleteUseCount()
        {
        }

        #endregion Occurrences

        public string Layer { get; set; }

        #region GDT, overlay text boxes and supplemental geometry

        public IEnumerable<ICadGdtAnnotation> GdtAnnotations => gdts;

        /// <summary>
        /// A lazy filter that is evaluated on each enumeration, so it shows deletions made after it
        /// was obtained. The AsArray form below takes a snapshot instead.
        /// </summary>
        public IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted => gdts.Where(g => !g.IsDeleted);

        public ICadGdtAnnotation[] GdtAnnotationsNotDeletedAsArray => GdtAnnotationsNotDeleted.ToArray();

        public IEnumerable<ICadOverlayTextBox> OverlayTextBoxes => overlayTextBoxes;

        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometry => supplementalGeometry;

        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted => supplementalGeometry.Where(s => !s.IsDeleted);

        public ICadSupplementalGeometry[] SupplementalGeometryNotDeletedAsArray => SupplementalGeometryNotDeleted.ToArray();

        /// <summary>
        /// The owner is set before the duplicate check. Adding an annotation that is already listed
        /// still points it at this component, without listing it twice.
        /// </summary>
        public void AddGdt(ICadGdtAnnotation gdtAnnotation)
        {
            gdtAnnotation.OwnerComponent = this;
            if (!gdts.Contains(gdtAnnotation))
                gdts.Add(gdtAnnotation);
        }

        /// <summary>
        /// Only list membership changes; the annotation's OwnerComponent is left as it was.
        /// </summary>
        public void RemoveGdt(ICadGdtAnnotation gdtAnnotation)
        {
            gdts.Remove(gdtAnnotation);
        }

        public void AddOverlayTextBox(ICadOverlayTextBox overlayTextBox)
        {
            overlayTextBox.OwnerComponent = this;
            if (!overlayTextBoxes.Contains(overlayTextBox))
                overlayTextBoxes.Add(overlayTextBox);
        }

        public void RemoveOverlayTextBox(ICadOverlayTextBox overlayTextBox)
        {
            overlayTextBoxes.Remove(overlayTextBox);
        }

        public void AddGeometry(ICadSupplementalGeometry geometry)
        {
            geometry.OwnerComponent = this;
            if (!supplementalGeometry.Contains(geometry))
                supplementalGeometry.Add(geometry);
        }

        public void RemoveSupplementalGeometry(ICadSupplementalGeometry suppGeom)
        {
            supplementalGeometry.Remove(suppGeom);
        }

        /// <summary>
        /// Returns the first annotation in insertion order whose fingerprint equals the given one,
        /// or null when none does. Deleted annotations are searched too.
        /// </summary>
        public ICadGdtAnnotation FindGdtByFingerprint(GdtFingerprint gdtFingerprint)
        {
            return gdts.FirstOrDefault(g => gdtFingerprint.Equals(g.Fingerprint));
        }

        public ICadOverlayTextBox FindOverlayTextBoxByFingerprint(OverlayTextBoxFingerprint overlayTextBoxFingerprint)
        {
            return overlayTextBoxes.FirstOrDefault(o => overlayTextBoxFingerprint.Equals(o.Fingerprint));
        }

        /// <summary>
        /// Null when no annotation has the id; deleted annotations are included in the search.
        /// </summary>
        public ICadGdtAnnotation FindGdtById(int gdtId)
        {
            return gdts.FirstOrDefault(g => g.Id == gdtId);
        }

        public ICadSupplementalGeometry FindSupById(int supId)
        {
            return supplementalGeometry.FirstOrDefault(s => s.Id == supId);
        }

        public ICadSupplementalGeometry FindSupplementalGeometryByFingerprint(SupplementalGeometryFingerprint supplementalGeometryFingerprint)
        {
            return supplementalGeometry.FirstOrDefault(s => supplementalGeometryFingerprint.Equals(s.Fingerprint));
        }

        public int GdtCount => gdts.Count;

        public int SupplementalGeometryCount => supplementalGeometry.Count;

        /// <summary>
        /// The new annotation gets this component as owner, but this method does not call AddGdt.
        /// It is not in GdtAnnotations, and the lookups do not find it, until it is added.
        /// </summary>
        public ICadGdtAnnotation CreateCadGdtAnnotation(string gdtId, GdtType gdtType)
        {
            return new CadDocGdtAnnotation(gdtId, gdtType, this);
        }

        /// <summary>
        /// As with annotations, this method does not call AddGeometry, so the new geometry is not
        /// listed until it is added.
        /// </summary>
        public ICadSupplementalGeometry CreateCadGeometry(string supplementalGeometryId, SupplementalGeometryType supplementalGeometryType)
        {
            return new CadDocSupplementalGeometry(supplementalGeometryId, supplementalGeometryType, this);
        }

        /// <summary>
        /// This document has no overlay text box entity of its own.
        /// </summary>
        public ICadOverlayTextBox CreateCadOverlayTextBox(string gdtId)
        {
            throw new NotSupportedException("Overlay text boxes cannot be created in this document.");
        }

        /// <summary>
        /// Index of the child among the same kind of children with an equal signature.
        /// </summary>
        public int FindIndexOfGeometricSignature(ICadDisplayableChild entity)
        {
            IEnumerable<ICadDisplayableChild> siblings;
            // The entity's own kind picks the sibling list. Anything that is none of the three
            // kinds is compared against Children, which also holds what a subclass adds.
            if (entity is ICadGdtAnnotation)
                siblings = gdts;
            else if (entity is ICadSupplementalGeometry)
                siblings = supplementalGeometry;
            else if (entity is ICadOverlayTextBox)
                siblings = overlayTextBoxes;
            else
                siblings = Children.OfType<ICadDisplayableChild>();

            // Keeps the siblings whose GeometricSignature equals the entity's, then takes the
            // entity's position among them. For annotations g1, g2, g3 with signatures A, B, A, g3
            // gives 1. An entity that is not among its siblings gives -1.
            return siblings.Where(s => Equals(s.GeometricSignature, entity.GeometricSignature)).ToList().IndexOf(entity);
        }

        #endregion GDT, overlay text boxes and supplemental geometry

        #region Views

        public void AddView(INamedView view)
        {
            // Only the concrete NamedView type gets its owner set; other INamedView
            // implementations are added without it.
            if (view is NamedView namedView)
                namedView.OwnerComponent = this;
            if (!views.Contains(view))
                views.Add(view);
        }

        public void RemoveView(INamedView view)
        {
            views.Remove(view);
        }

        /// <summary>
        /// Returns the first view in insertion order whose MatchesName accepts the name, or null
        /// when none does.
        /// </summary>
        public INamedView GetViewByName(string viewName)
        {
            return views.FirstOrDefault(v => v.MatchesName(viewName));
        }

        public INamedView GetViewById(ViewId id)
        {
            return views.FirstOrDefault(v => v.ViewId == id);
        }

        public IEnumerable<INamedView> Views => views;

        public IEnumerable<INamedView> ViewsNotDeleted => views.Where(v => !v.IsDeleted);

        public int ViewCount => views.Count;

        #endregion Views

        #region Source CAD ids

        /// <summary>
        /// Exposes the backing list itself. Items added through it go straight into the component
        /// and skip the duplicate check of AddSourceCadIdTrail.
        /// </summary>
        public IList<SourceCadIdTrail> SourceCadIdTrails => sourceCadIdTrails;

        public void AddSourceCadIdTrail(SourceCadIdTrail trail)
        {
            if (!sourceCadIdTrails.Contains(trail))
                sourceCadIdTrails.Add(trail);
        }

        #endregion Source CAD ids

        /// <summary>
        /// Every child entity of this component: annotations, overlay text boxes, supplemental
        /// geometry and views, plus what a subclass adds.
        /// </summary>
        public virtual IEnumerable<ICadEntity> Children =>
            gdts.Cast<ICadEntity>().Concat(overlayTextBoxes).Concat(supplementalGeometry).Concat(views);

        /// <summary>
        /// True for this component's own Id or the Id of a direct child from Children. Deleted
        /// children count, and children of children are not searched.
        /// </summary>
        public bool ContainsId(int entityId)
        {
            return Id == entityId || Children.Any(c => c.Id == entityId);
        }

        public abstract int NumberOfPolygons { get; }

        /// <summary>
        /// The values go through AddImportedAttributeValue, so they arrive as pending imports on
        /// this entity. FinishAttributeImport must run before they can be read as attributes.
        /// </summary>
        public void CopyImportedAttributesFromComponent(ICadDagComponent fromOtherComponent)
        {
            foreach (var attributeId in fromOtherComponent.GetImportedAttributeIds())
            {
                // A source that is a CadDocEntity supplies each attribute's own creating action
                // id, falling back to its entity ActionId. Any other source gives its single
                // ActionId to every attribute.
                int actionId = fromOtherComponent is CadDocEntity other ? other.GetImportedAttributeActionId(attributeId) : fromOtherComponent.ActionId;
                AddImportedAttributeValue(attributeId.Name, fromOtherComponent.GetImportedAttributeValue(attributeId), actionId);
            }
        }

        #region Bounding box

        /// <summary>
        /// The box of what the component places itself (its geometry, or its instances) in its
        /// local space.
        /// </summary>
        protected abstract BBox CalculateContentBoundingBox(bool geometryOnly);

        /// <summary>
        /// With geometryOnly only the subclass's content box is returned. Otherwise the visual
        /// boxes of non-deleted GDT annotations and supplemental geometry are merged into it;
        /// overlay text boxes and views never contribute.
        /// </summary>
        public BBox CalculateBoundingBox(bool geometryOnly)
        {
            var box = CalculateContentBoundingBox(geometryOnly);
            if (!geometryOnly)
            {
                foreach (var child in GdtAnnotationsNotDeleted.Cast<ICadDisplayableChild>().Concat(SupplementalGeometryNotDeleted))
                {
                    // A child with no visual representation, or with an empty box, is skipped so
                    // it cannot change the result.
                    var childBox = child.VisualRepresentation?.GetBBox();
                    if (childBox != null && !childBox.IsEmpty())
                        box.Add(childBox);
                }
            }
            return box;
        }

        public void AddToBoundingBox(BBox boundingBox, Matrix4x4 localTransform, bool geometryOnly)
        {
            var box = CalculateBoundingBox(geometryOnly);
            // An empty component contributes nothing, so the method returns before transforming
            // and the caller's box is left unchanged.
            if (box.IsEmpty())
                return;
            // The transform is applied after the children were merged, so annotations and geometry
            // move together with the content as one box.
            box.Transform(localTransform);
            boundingBox.Add(box);
        }

        #endregion Bounding box
    }
}
