using System.Collections.Generic;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  public interface ICadDagComponent : ICadDagBase
  {

    /// <summary>
    /// Number of occurrences placing this component; PostDeleteUseCount leaves out the deleted
    /// ones.
    /// </summary>
    int UseCount { get; }
    IEnumerable<ICadComponentOccurrence> Occurrences { get; }

    string Layer { get; set; }

    int PostDeleteUseCount { get; }
    /// <summary>
    /// Call this after deleting occurrences, so the post-delete count is computed again.
    /// </summary>
    void InvalidatePostDeleteUseCount();

    IEnumerable<ICadGdtAnnotation> GdtAnnotations { get; }
    /// <summary>
    /// The NotDeleted lists skip entries marked IsDeleted; the full lists still contain them.
    /// </summary>
    IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted { get; }

    IEnumerable<ICadOverlayTextBox> OverlayTextBoxes { get; }
    IEnumerable<ICadSupplementalGeometry> SupplementalGeometry { get; }
    IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted { get; }

    void AddGdt(ICadGdtAnnotation gdtAnnotation);
    void RemoveGdt(ICadGdtAnnotation gdtAnnotation);
    void AddOverlayTextBox(ICadOverlayTextBox overlayTextBox);
    void RemoveOverlayTextBox(ICadOverlayTextBox overlayTextBox);

    void AddGeometry(ICadSupplementalGeometry geometry);
    void RemoveSupplementalGeometry(ICadSupplementalGeometry suppGeom);

    ICadGdtAnnotation FindGdtByFingerprint(GdtFingerprint gdtFingerprint);
    ICadOverlayTextBox FindOverlayTextBoxByFingerprint(OverlayTextBoxFingerprint overlayTextBoxFingerprint);
    ICadGdtAnnotation FindGdtById(int gdtId);
    ICadSupplementalGeometry FindSupById(int supId);

    ICadSupplementalGeometry FindSupplementalGeometryByFingerprint(SupplementalGeometryFingerprint supplementalGeometryFingerprint);

    int GdtCount { get; }
    int SupplementalGeometryCount { get; }

    #region Views


    void AddView(INamedView view);
    void RemoveView(INamedView view);
    INamedView GetViewByName(string viewName);
    INamedView GetViewById(ViewId id);
    IEnumerable<INamedView> Views { get; }
    IEnumerable<INamedView> ViewsNotDeleted { get; }

    int ViewCount { get; }

    #endregion

    #region Source CAD IDs


    /// <summary>
    /// Gets a list of the documents in which this component exists,
    /// each described by the ID of the most recent part with that
    /// component ID.  This list can be affected by aliases.
    /// </summary>
    IList<SourceCadIdTrail> SourceCadIdTrails { get; }
    #endregion Source CAD IDs

    #region Supplemental Geometry
    /// <summary>
    /// Array snapshot of the not-deleted supplemental geometry, for indexed loops.
    /// </summary>
    ICadSupplementalGeometry[] SupplementalGeometryNotDeletedAsArray { get; }
    #endregion Supplemental Geometry

    #region GDT
    /// <summary>
    /// Array snapshot of the not-deleted annotations.
    /// </summary>
    ICadGdtAnnotation[] GdtAnnotationsNotDeletedAsArray { get; }

    int NumberOfPolygons { get; }
    #endregion GDT
    /// <summary>
    /// Adds the specified trail to the list of source CAD ID trails, unless
    /// it is already present (in which case, this callout is ignored.
    /// </summary>
    /// <param name="trail">The trail to add.</param>
    void AddSourceCadIdTrail(SourceCadIdTrail trail);

    /// <summary>
    /// True when the id belongs to this component or to one of its child entities.
    /// </summary>
    bool ContainsId(int entityId);

    /// <summary>
    /// Finds the index of the child ICadDisplayableChild with the mathcing GeometricSignature.
    /// </summary>    
    int FindIndexOfGeometricSignature(ICadDisplayableChild entity);

    /// <summary>
    /// Creates an annotation owned by this component; the source CAD id is given as a string.
    /// </summary>
    ICadGdtAnnotation CreateCadGdtAnnotation(string gdtId, GdtType gdtType);
    ICadSupplementalGeometry CreateCadGeometry(string supplementalGeometryId, SupplementalGeometryType supplementalGeometryType = SupplementalGeometryType.Unknown);

    /// <summary>
    /// Copies only the imported attribute values from the other component, not its children.
    /// </summary>
    void CopyImportedAttributesFromComponent(ICadDagComponent fromOtherComponent);
    /// <summary>
    /// With geometryOnly set, annotations and other non-geometry children are left out of the box.
    /// </summary>
    BBox CalculateBoundingBox(bool geometryOnly);
    /// <summary>
    /// Grows the given box in place, using the local transform to map this component into the
    /// caller's space.
    /// </summary>
    void AddToBoundingBox(BBox boundingBox, Matrix4x4 localTransform, bool geometryOnly);
    ICadOverlayTextBox CreateCadOverlayTextBox(string gdtId);
  }
}
