using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved view: camera, visibility, placement, colour, clipping and annotations. Entities are
    /// referenced by fingerprint rather than by live object, so the view can outlive model
    /// regeneration.
    /// </summary>
    public interface INamedView : ICameraSettings, IEquatable<INamedView>, ICadEntity, ICadVariant, IFingerprintable, IDynamicObject
    {
        #region Publicly Exposed View Properties
        /// <summary>
        /// Published name of the view
        /// </summary>
        string PublishedName { get; set; }

        /// <summary>
        /// Unique ID of the NamedView, assigned at creation.
        /// </summary>
        ViewId ViewId { get; }

        /// <summary>
        /// Flag whether the view is "deleted" or not.
        /// </summary>
        bool IsDeleted { get; set; }

        /// <summary>
        /// Flag whether the view is the default view or not.
        /// </summary>
        bool IsDefault { get; set; }

        /// <summary>
        /// The render mode that the View is made with.
        /// </summary>
        RenderMode RenderMode { get; set; }

        /// <summary>
        /// Flag whether the view is a legacy HS View (when false, the NamedView is a Superset view)
        /// </summary>
        bool IsLegacyHideView { get; set; }

        /// <summary>
        /// Count of Annotations in the view.
        /// </summary>
        int AnnotationCount { get; }

        /// <summary>
        /// Read-only enumeration; use ClearAnnotations or RemoveAnnotations to change it.
        /// </summary>
        IEnumerable<ICadAnnotation> Annotations { get; }

        /// <summary>
        /// Removes any added annotations in the view
        /// </summary>
        void ClearAnnotations();

        /// <summary>
        /// Number of clipping planes
        /// </summary>
        int ClippingPlaneCount { get; }

        /// <summary>
        /// Enumerable of the set of clipping planes in the order they were added to the view.
        /// </summary>
        IEnumerable<Plane3d> ClippingPlanes { get; }

        /// <summary>
        /// Add a Clipping plane to the view
        /// </summary>
        void AddClippingPlane(Plane3d plane);

        /// <summary>
        /// Remove all Clipping planes
        /// </summary>
        void ClearClippingPlanes();

        /// <summary>
        /// Information about the clipping regions associated with the view.
        /// </summary>
        BoxClippingPlaneInfo ClippingPlaneInfo { get; set; }

        /// <summary>
        /// Determines if the fingerprint is contained in the EntitiesToShow list
        /// </summary>
        bool IsEntityInHideShowCollection(ICoreFingerprint occurrenceFingerprint);

        /// <summary>
        /// Count of EntitiesToShow in the view
        /// </summary>
        int EntitiesToShowCount { get; }

        /// <summary>
        /// Enumeration of EntitiesToShow in the view
        /// </summary>
        IEnumerable<ICoreFingerprint> EntitiesToShow { get; }

        /// <summary>
        /// Adds a fingerprint to a NamedViews's "Entities To Show"
        /// </summary>
        void AddEntityToShow(ICoreFingerprint fingerprint);

        /// <summary>
        /// Removes the fingerprint from a NamedView's "Entities To Show"
        /// </summary>
        bool RemoveEntityToShow(ICoreFingerprint fingerprint);

        /// <summary>
        /// Removes all entities from the EntitiesToShow
        /// </summary>
        void ClearEntitiesToShow();

        /// <summary>
        /// Enumerable of all placed occurrences in this view.
        /// </summary>
        IEnumerable<KeyValuePair<ICoreFingerprint, PlacementInfo>> Placement { get; }

        /// <summary>
        /// Add placement metadata associated with this view.
        /// </summary>
        void AddPlacement(ICoreFingerprint fingerprint, PlacementInfo placementInfo);

        /// <summary>
        /// Fetch the placement metadata associated with the given entity fingerprint.
        /// </summary>
        PlacementInfo GetPlacement(ICoreFingerprint fingerprint);

        /// <summary>
        /// Gets the number of placed occurrences in this view.
        /// </summary>
        int PlacementCount { get; }

        /// <summary>
        /// Removes all the placed occurrences and coordinate systems from the view.
        /// </summary>
        void ClearPlacedOccurrencesAndCoordinateSystems();

        /// <summary>
        /// Removes the odccurrence from the placement
        /// </summary>
        bool RemovePlacedOccurrenceAndCoordinateSystem(ICoreFingerprint fingerPrint);

        /// <summary>
        /// Get an enumerable of all the modifier override faces in the NamedView.
        /// </summary>
        IEnumerable<KeyValuePair<ICoreFingerprint, Color4f>> ColorOverride { get; }

        /// <summary>
        /// Add a fingerprint to list of color overrides in the view
        /// </summary>
        void AddColorOverride(ICoreFingerprint fingerprint, Color4f color);

        /// <summary>
        /// Get the color override for a specific face
        /// </summary>
        Color4f GetColorOverride(ICoreFingerprint fingerprint);

        /// <summary>
        /// Number of Color Override Objects
        /// </summary>
        int ColorOverrideCount { get; }

        /// <summary>
        /// Remove all color overrides
        /// </summary>
        void ClearColorOverrides();

        /// <summary>
        /// Remove a color overide based on a fingerprint
        /// </summary>
        bool RemoveColorOverride(ICoreFingerprint fingerPrint);

        /// <summary>
        /// Fingerprints whose flashing state is on. SetFlashing with false takes a fingerprint out
        /// of this set.
        /// </summary>
        IEnumerable<ICoreFingerprint> Flashing { get; }
        void ClearFlashingStates();
        void SetFlashing(ICoreFingerprint fingerprint, bool state);

        /// <summary>
        /// Applies the matrix to the view's spatial data, such as camera and placements, in one
        /// step.
        /// </summary>
        void TransformView(Matrix4x4 transform);
        /// <summary>
        /// Cap geometry fills the cut faces left by clipping planes. It is stored apart from
        /// ClippingPlanes, so clearing one does not clear the other.
        /// </summary>
        void AddSectionCapGeometry(ICadSupplementalGeometry capGeometry);
        void ClearSectionCapGeometry();
        IEnumerable<ICadSupplementalGeometry> SectionCapGeometry { get; }

        /// <summary>
        /// Copies into another document. Whether the ViewId is kept is decided by the
        /// implementation; use DeepCopyAndPreserveId when the id must stay the same.
        /// </summary>
        INamedView DeepCopy(ICadDocument newOwnerDocument);
        /// <summary>
        /// Keeps the same ViewId, so the copy and the source compare as the same view. Use it for
        /// replacing a view, not for adding a second one.
        /// </summary>
        INamedView DeepCopyAndPreserveId(ICadDocument newOwnerDocument);

        /// <summary>
        /// Re-parents the copy to another component in the same document.
        /// </summary>
        INamedView DeepCopy(ICadDagComponent newOwnerComponent);

        /// <summary>
        /// Moves the copy to both a new document and a new owner component in one step.
        /// </summary>
        INamedView DeepCopy(ICadDocument newOwnerDocument, ICadDagComponent newOwnerComponent);
        /// <summary>
        /// Returns the view expressed relative to the given owner occurrence in the product.
        /// </summary>
        INamedView TransformWithRespectToOwnerOccurrence(ICadComponentOccurrence ownerOccurrence, ICadProduct product);

        /// <summary>
        /// Re-syncs the entity ids stored in the fingerprints with the given product after its ids
        /// have changed.
        /// </summary>
        void FixFingerprintEntityIds(ICadProduct product);
        /// <summary>
        /// Fills in fingerprint data that is missing, by looking it up in the product.
        /// </summary>
        void AddMissingFingerprintInformation(ICadProduct product);

        /// <summary>
        /// Compares the content of two views while ignoring camera and placement, so views that
        /// differ only in those parts count as equal.
        /// </summary>
        bool EqualsIgnoreCameraAndPlacement(INamedView otherView, ICadProduct product);

        /// <summary>
        /// Swaps a fingerprint that was merged by collapsing for its replacement throughout the
        /// view.
        /// </summary>
        void ReplaceCollapsedFingerprint(ICoreFingerprint searchFp, ICoreFingerprint replaceFp);
        /// <summary>
        /// Gives the view a new identity. Use it after a copy so that two views do not share one
        /// ViewId.
        /// </summary>
        void GenerateNewId();
        /// <summary>
        /// Re-evaluates the view against the product after a command runs. outputArgs is passed by
        /// ref so the call can add to or replace the results.
        /// </summary>
        void Refresh(ICadProduct product, CommandSets.ICommandArgs args, ref ICommandOutputArgs outputArgs, bool isUpdateRecipe);

        #endregion

        #region Publicly Exposed calculated data
        /// <summary>
        /// All entities fingerprints (except those hidden in a specific named view) that exist within the CAD representation of this view
        /// </summary>
        IEnumerable<ICoreFingerprint> AllEntities { get; }

        /// <summary>
        /// Returns the Promoted From Fingerprint of this view.
        /// </summary>
        ICoreFingerprint PromotedFromFingerprint { get; }

        /// <summary>
        /// Gets the component that this view lives in.
        /// </summary>
        ICadDagComponent OwnerComponent { get; }

        /// <summary>
        /// Gets the number of part bodies in this view.
        /// </summary>
        int PartBodyCount { get; }

        /// <summary>
        /// Gets the number of gdt in this view.
        /// </summary>
        int GdtCount { get; }

        /// <summary>
        /// Gets the number of supplemental geometry in this view.
        /// </summary>
        int SupplementalGeometryCount { get; }

        /// <summary>
        /// Gets the number of times the higher UI level has reloaded this view since its creation or since it has been marked dirty
        /// </summary>
        int VisibilityUpdateCount { get; }

        /// <summary>
        /// Gets the number of times the view has been updated since its construction.
        /// This value is mutated during current updates.
        /// You can snapshot the value and know how many updates have occurred between the snap shots.
        /// </summary>
        int UpdateCount { get; }

        /// <summary>
        /// Gets or sets the captured selection bounding box for frozen temp graphics.
        /// </summary>
        BBox CapturedSelectionBoundingBox { get; set; }
        #endregion

        #region Updates Data Fields of View when the design has changed (via recipe regeneration)
        /// <summary>
        /// Moves the camera so that the given box fits the viewport.
        /// </summary>
        void CameraFitToBbox(BBox bbox);

        /// <summary>
        /// Re-keys a placement entry after regeneration so the same occurrence keeps its stored
        /// placement.
        /// </summary>
        void ReplacePlacementFingerprint(ICoreFingerprint originalFingerprint, ICoreFingerprint newFingerprint);
        /// <summary>
        /// Re-keys a colour override in the same way as ReplacePlacementFingerprint.
        /// </summary>
        void ReplaceColorOverrideFingerprint(ICoreFingerprint originalFingerprint, ICoreFingerprint newFingerprint);

        /// <summary>
        /// Re-points the promoted-from link after its source fingerprint changes.
        /// </summary>
        void ReplacePromotedFromFingerprint(ICoreFingerprint newFingerprint);

        /// <summary>
        /// Collapses visibility into the smallest set of occurrences and records which view names
        /// see each occurrence. Actions listed in actionIdsToIgnore are left out.
        /// </summary>
        void OptimizeAndTrackVisibleOccurrences(ICadDocument cadDocument, Dictionary<ICadComponentOccurrence, ICadComponentOccurrence> assemblyOccurrencesWithNoGeometry, MapMap<ICadOccurrence, string, bool> occurrenceToViewNamesMap, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap, HashSet<int> actionIdsToIgnore);

        /// <summary>
        /// Rebuilds EntitiesToShow from an evaluated view. checkCollapseRule controls whether
        /// collapse rules are applied while doing so.
        /// </summary>
        void UpdateViewShowList(ICadDocument document, IEvaluatedNamedView evaluatedView, bool checkCollapseRule, HashSet<int> actionIdsToIgnore);

        /// <summary>
        /// Removes every annotation for which qualifierFunc returns true. Returns whether any were
        /// removed.
        /// </summary>
        bool RemoveAnnotations(System.Func<ICadGdtOccurrence,bool> qualifierFunc, IHideableEntityProvider fingerprintResolver);

        /// <summary>
        /// Queries are stored with the view and removed by action id, so each query needs a
        /// distinct action id.
        /// </summary>
        void AddQuery(ViewQueryInfo queryInfo);

        /// <summary>
        /// Removes the query whose action id matches.
        /// </summary>
        void RemoveQuery(int queryActionId);

        /// <summary>
        /// Queries kept with the view.
        /// </summary>
        IList<ViewQueryInfo> Queries { get; }

        /// <summary>
        /// Removes every query from the view.
        /// </summary>
        void ClearQueries();
        #endregion

        #region Utility Properties / Helpers
        /// <summary>
        /// A name that may collide with other views; NameWasFixed records whether it has been
        /// adjusted.
        /// </summary>
        string NonUniqueName { get; set; }
        /// <summary>
        /// Set once the name has been adjusted to avoid a clash.
        /// </summary>
        bool NameWasFixed { get; set; }
        #endregion
    }
}
