/*
 * Contract for one placed component in the occurrence tree, either an assembly or a part. It
 * combines placement (the instance transform, displaced transforms in the default view, and fully
 * resolved transforms), tree identity (bread crumb indices, a bread crumb path, depth), and
 * separate child collections for GDT, supplemental geometry, view, body and overlay text box
 * occurrences. Each collection has add, enumerate and id lookup members. Lookups exist both by the
 * occurrence's own id and by the id of the entity it refers to, as in GetGdtOccurrenceById versus
 * GetGdtOccurrenceByGdtId.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
  /// <summary>
  /// Encapsulates an occurrence of a component either assembly or part.
  /// </summary>
  public interface ICadComponentOccurrence : ICadOccurrence
  {
    #region Attributes

    Matrix4x4 InstanceTransform { get; }

    #endregion

    #region GetDisplaced
    /// <summary>
    /// These three getters are all evaluated in the default view, while
    /// GetFullyResolvedTransformForView takes an explicit evaluated named view.
    /// </summary>
    Matrix4x4 GetDisplacedCoordinateSystemInDefaultView();
    Matrix4x4 GetDisplacedPlacementInDefaultView();
    Matrix4x4 GetDisplacedTransformInDefaultView();
    #endregion


    #region Get Members
    ICadInstance Instance { get; set; }
    /// <summary>
    /// The bread crumb is a list of ints, the same IList&lt;int&gt; shape that
    /// ICadAssemblyOccurrence.FindByPath accepts to locate a node.
    /// </summary>
    IList<int> BreadCrumb { get; }
    ICadDagComponent DagComponent { get; set; }
    /// <summary>
    /// Separate from the IsDeleted inherited through ICadOccurrence.
    /// </summary>
    bool IsSelfDeleted { get; }
    bool IsRootOfCollapseTree { get; }
    IEnumerable<ICadComponentOccurrence> GetSubtreeComponentOccurrences();


    #endregion Get Members

    #region High performance navigation methods

    CadDocBreadCrumbPath BreadCrumbPath { get; }

    /// <summary>
    /// Matches compares this occurrence against a path plus the occurrence's component and its
    /// parent instance, so a caller needs all three.
    /// </summary>
    bool Matches(CadDocBreadCrumbPath path, ICadDagComponent occurrenceComponent, ICadInstance parentInstance);

    #endregion High performance navigation methods

    Vector3d GetCentroidInWcs();
    Matrix4x4 GetFullyResolvedTransform();

    Matrix4x4 GetFullyResolvedTransformForView(IEvaluatedNamedView evalView);

    void AddGdtOccurrence(ICadGdtOccurrence gdtOccurrence);
    void AddSupplementalGeometryOccurrence(ICadSupplementalGeometryOccurrence supplementalOccurrence);
    void AddViewOccurrence(ICadViewOccurrence viewOccurrence);
    void AddBodyOccurrence(ICadBodyOccurrence bodyOccurrence);
    void AddOverlayTextBoxOccurrence(ICadOverlayTextBoxOccurrence overlayTextBoxOccurrence);
    /// <summary>
    /// Typed as ICadChildOccurrence, the common base that GDT, body and overlay text box
    /// occurrences share.
    /// </summary>
    IEnumerable<ICadChildOccurrence> ChildNodes { get; }
    IEnumerable<ICadGdtOccurrence> GdtNodes { get; }
    IEnumerable<ICadOverlayTextBoxOccurrence> OverlayTextBoxNodes { get; }
    SourceCadIdTrail SourceCadIdTrail { get; }
    IEnumerable<ICadViewOccurrence> ViewNodes { get; }
    IEnumerable<ICadSupplementalGeometryOccurrence> SupplementalGeometryNodes { get; }
    IEnumerable<ICadBodyOccurrence> BodyNodes { get; }
    /// <summary>
    /// Counts are declared for GDT, supplemental geometry, body and view nodes, but there is no
    /// overlay text box count.
    /// </summary>
    int GdtNodesCount { get; }
    int SupplementalGeometryNodesCount { get; }
    int BodyNodesCount { get; }
    int ViewNodesCount { get; }

    ICadGdtOccurrence GetGdtOccurrenceById(int id);
    ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int id);
    ICadBodyOccurrence GetBodyOccurrenceById(int id);
    /// <summary>
    /// These fingerprint finders return the general ICadEntity, not the specific occurrence type,
    /// so callers cast the result.
    /// </summary>
    ICadEntity FindGdtOccurrenceByFingerprint(GdtOccurrenceFingerprint gdtOccurrenceFingerprint);
    ICadEntity FindOverlayTextBoxOccurrenceByFingerprint(OverlayTextBoxOccurrenceFingerprint overlayTextBoxOccurrenceFingerprint);
    ICadEntity FindSupplementalGeometryOccurrenceByFingerprint(SupplementalGeometryOccurrenceFingerprint supplementalGeometryOccurrenceFingerprint);
    ICadEntity FindViewOccurrenceByFingerprint(ViewOccurrenceFingerprint viewOccurrenceFingerprint);
    ICadViewOccurrence GetViewOccurrenceById(int viewOccurrenceId);
    /// <summary>
    /// Returns a sequence of child occurrences; staleness is the IsStale flag that every
    /// ICadOccurrence carries.
    /// </summary>
    IEnumerable<ICadChildOccurrence> RemoveStaleChildOccurrences();
    ICadChildOccurrence GetChildOccurrenceById(int childOccurrenceId);
    ICadGdtOccurrence GetGdtOccurrenceByGdtId(int gdtId);
    ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceBySupplementalId(int supId);
    ICadBodyOccurrence GetBodyOccurrenceByBodyId(int bodyId);
    ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceByOverlayTextBoxId(int gdtId);
    int GetDepth();
  }
}
