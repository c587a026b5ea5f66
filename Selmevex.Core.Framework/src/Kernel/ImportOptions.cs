/*
 * Mutable bag of import settings covering surface and wireframe filtering, assembly and component
 * handling, tessellation parameters, PMI, attribute and supplemental-geometry scopes, and CATIA
 * view options. Each property reads and writes one private field with no validation. Fields
 * declared at the top start at false, zero or null, while those declared after Set carry explicit
 * defaults. Set copies a chosen subset of fields from another instance onto this one.
 */
using System;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Kernel
{
    [Serializable]
    public class ImportOptions
    {
        /// <summary>
        /// No initializer, so these start as false, 0.0 or null until set.
        /// </summary>
        bool ignoreSurfaces;
        bool differentiateMeshFacesByFeature;
        bool expandAssembliesToTree;
        bool deleteComponentsWithEmptyReferenceSets;
        bool combineDisjointBodies;
        bool incorporateClippingPlanesIntoTessellation;
        bool joinVertexData;
        bool useExactChordHeight;
        bool flipComponentNames;
        bool filterShownInViews;
        /// <summary>
        /// Null means no depth has been set.
        /// </summary>
        int? maximumViewDepth;
        bool repair3dxStepPMI;
        bool analyticalTessellation;
        bool tessellationWithGrid;
        double maximumGridStitchLength;
        /// <summary>
        /// The grid stitch length and the triangle edge length both start at 0.0.
        /// </summary>
        double maximumTriangleEdgeLength;

        /// <summary>
        /// Stored in incorporateClippingPlanesIntoTessellation.
        /// </summary>
        public bool IncorporateClippingPlanes
        {
            get => incorporateClippingPlanesIntoTessellation;
            set => incorporateClippingPlanesIntoTessellation = value;
        }

        public bool JoinVertexData
        {
            get => joinVertexData;
            set => joinVertexData = value;
        }

        /// <summary>
        /// All three scope settings start at EScope.None.
        /// </summary>
        public EScope ImportPmiScope
        {
            get => importPmiScope;
            set => importPmiScope = value;
        }

        public EScope ImportAttributesScope
        {
            get => importAttributesScope;
            set => importAttributesScope = value;
        }

        /// <summary>
        /// Stored in importSupplementalGeometry.
        /// </summary>
        public EScope ImportSupplementalGeometryScope
        {
            get => importSupplementalGeometry;
            set => importSupplementalGeometry = value;
        }

        public bool FitViewsToVisibleGDT
        {
            get => fitViewsToVisibleGDT;
            set => fitViewsToVisibleGDT = value;
        }

        public bool IgnoreSuppressedEntities
        {
            get => ignoreSuppressedEntities;
            set => ignoreSuppressedEntities = value;
        }

        /// <summary>
        /// Starts false, unlike IgnoreWireframes and IgnoreSuppressedEntities, which start true.
        /// </summary>
        public bool IgnoreSurfaces
        {
            get => ignoreSurfaces;
            set => ignoreSurfaces = value;
        }

        public bool IgnoreWireframes
        {
            get => ignoreWireframes;
            set => ignoreWireframes = value;
        }


        /// <summary>
        /// Starts as Color4f.GunMetalGray; Set overwrites it only when the source color is not
        /// null.
        /// </summary>
        public Color4f DefaultPartColor
        {
            get => defaultPartColor;
            set => defaultPartColor = value;
        }

        public bool CombineDisjointBodies
        {
            get => combineDisjointBodies;
            set => combineDisjointBodies = value;
        }

        public bool RepairMeshData
        {
            get => repairMeshData;
            set => repairMeshData = value;
        }

        public bool DifferentiateMeshFacesByFeature
        {
            get => differentiateMeshFacesByFeature;
            set => differentiateMeshFacesByFeature = value;
        }

        public bool ExpandAssembliesToTree
        {
            get => expandAssembliesToTree;
            set => expandAssembliesToTree = value;
        }

        public double MeshChordHeightInMm
        {
            get => meshChordHeightInMm;
            set => meshChordHeightInMm = value;
        }

        public double MeshAngleControl
        {
            get => meshAngleControl;
            set => meshAngleControl = value;
        }

        public bool DeleteComponentsWithEmptyReferenceSets
        {
            get => deleteComponentsWithEmptyReferenceSets;
            set => deleteComponentsWithEmptyReferenceSets = value;
        }

        public bool UseExactChordHeight
        {
            get => useExactChordHeight;
            set => useExactChordHeight = value;
        }

        public double MeshChordHeightRatio
        {
            get => meshChordHeightRatio;
            set => meshChordHeightRatio = value;
        }

        public double MeshAngleTolerance
        {
            get => meshAngleTolerance;
            set => meshAngleTolerance = value;
        }

        public int HoopsLevelOfDetail
        {
            get => hoopsLevelOfDetail;
            set => hoopsLevelOfDetail = value;
        }

        public bool FlipComponentNames
        {
            get => flipComponentNames;
            set => flipComponentNames = value;
        }

        #region CATIA V5 MCD import

        /// <summary>
        /// Starts as an empty string rather than null; Set copies the source's reference as is.
        /// </summary>
        public string ViewPromotionPattern
        {
            get => viewPromotionPattern;
            set => viewPromotionPattern = value;
        }

        public bool IncludeCATIAViews
        {
            get => includeCATIAViews;
            set => includeCATIAViews = value;
        }

        public bool IncludeCATIACaptures
        {
            get => includeCATIACaptures;
            set => includeCATIACaptures = value;
        }

        public bool FilterShownInViews
        {
            get => filterShownInViews;
            set => filterShownInViews = value;
        }

        public int? MaximumViewDepth
        {
            get => maximumViewDepth;
            set => maximumViewDepth = value;
        }

        public bool Repair3dxStepPMI
        {
            get => repair3dxStepPMI;
            set => repair3dxStepPMI = value;
        }
        #endregion


        /// <summary>
        /// Copied by Set, unlike TessellationWithGrid, MaximumGridStitchLength and
        /// MaximumTriangleEdgeLength below.
        /// </summary>
        public bool AnalyticalTessellation
        {
            get { return this.analyticalTessellation; }
            set { this.analyticalTessellation = value; }
        }

        public bool TessellationWithGrid
        {
            get { return this.tessellationWithGrid; }
            set { this.tessellationWithGrid = value; }
        }

        public double MaximumGridStitchLength
        {
            get { return this.maximumGridStitchLength; }
            set { this.maximumGridStitchLength = value; }
        }

        public double MaximumTriangleEdgeLength
        {
            get => maximumTriangleEdgeLength;
            set => maximumTriangleEdgeLength = value;
        }

        /// <summary>
        /// Copies field by field from inOther, reading its fields directly rather than through
        /// properties. Not copied: incorporateClippingPlanesIntoTessellation, joinVertexData,
        /// fitViewsToVisibleGDT, repairMeshData, tessellationWithGrid, maximumGridStitchLength and
        /// maximumTriangleEdgeLength, which keep this instance's values. A new field is copied only
        /// if a line is added here. A null inOther throws NullReferenceException.
        /// </summary>
        public void Set(ImportOptions inOther)
        {
            ignoreSuppressedEntities = inOther.ignoreSuppressedEntities;
            differentiateMeshFacesByFeature = inOther.differentiateMeshFacesByFeature;
            expandAssembliesToTree = inOther.expandAssembliesToTree;
            ignoreSurfaces = inOther.ignoreSurfaces;
            ignoreWireframes = inOther.ignoreWireframes;
            // Keeps the current color when the source's is null; every other copied field is
            // assigned unconditionally.
            if (inOther.defaultPartColor != null)
            {
                defaultPartColor = inOther.defaultPartColor;
            }
            combineDisjointBodies = inOther.combineDisjointBodies;
            importPmiScope = inOther.importPmiScope;
            importAttributesScope = inOther.importAttributesScope;
            importSupplementalGeometry = inOther.importSupplementalGeometry;
            meshChordHeightInMm = inOther.meshChordHeightInMm;
            meshAngleControl = inOther.meshAngleControl;
            useExactChordHeight = inOther.useExactChordHeight;
            meshChordHeightRatio = inOther.meshChordHeightRatio;
            meshAngleTolerance = inOther.meshAngleTolerance;
            hoopsLevelOfDetail = inOther.hoopsLevelOfDetail;
            deleteComponentsWithEmptyReferenceSets = inOther.deleteComponentsWithEmptyReferenceSets;
            flipComponentNames = inOther.flipComponentNames;
            viewPromotionPattern = inOther.viewPromotionPattern;
            includeCATIAViews = inOther.includeCATIAViews;
            includeCATIACaptures = inOther.includeCATIACaptures;
            filterShownInViews = inOther.filterShownInViews;
            // A nullable copy, so a source with no depth clears any depth set here.
            maximumViewDepth = inOther.maximumViewDepth;
            repair3dxStepPMI = inOther.repair3dxStepPMI;
            analyticalTessellation = inOther.analyticalTessellation;
        }

        /// <summary>
        /// Ignoring suppressed entities and wireframes, fitting views to GDT and mesh repair all
        /// start true.
        /// </summary>
        bool ignoreSuppressedEntities = true;
        bool ignoreWireframes = true;
        Color4f defaultPartColor = Color4f.GunMetalGray;
        EScope importPmiScope = EScope.None;
        EScope importAttributesScope = EScope.None;
        EScope importSupplementalGeometry = EScope.None;
        bool fitViewsToVisibleGDT = true;
        bool repairMeshData = true;
        /// <summary>
        /// Mesh defaults are chord height 0.1, angle control 0.5, chord height ratio 200.0, angle
        /// tolerance 30.0 and level of detail 2.
        /// </summary>
        double meshChordHeightInMm = 0.1;
        double meshAngleControl = 0.5;
        double meshChordHeightRatio = 200.0;
        double meshAngleTolerance = 30.0;
        int hoopsLevelOfDetail = 2;
        string viewPromotionPattern = "";
        /// <summary>
        /// CATIA views and captures are included by default.
        /// </summary>
        bool includeCATIAViews = true;
        bool includeCATIACaptures = true;
    }
}
