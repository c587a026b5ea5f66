/*
 * Defines the tessellation kind and the settings shared by the brep tessellation and meshing
 * arguments. These cover faceting limits (angle, chord height, maximum size), mesh optimization
 * (polygons, smoothing, hole sizes and planar angle tolerance), and flags for clipping planes,
 * joined vertex data and ignored face colors. TessellateType picks the kind.
 */
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Fingerprints;

namespace Selmevex.Core.Framework.CommandSets
{
    public enum TessellationType
    {
        /// <summary>
        /// With no explicit values, Brep through None take 0 to 3, and Default takes 4 as the fifth
        /// member; Brep is what an unset field holds.
        /// </summary>
        Brep, Mesh, Undetermined, None,
        // Appended for the NX format: the kernel's own choice.
        Default
    }

    /// <summary>
    /// Joint interface to the TessellateBrepCmdArgs and MeshBrepCmdArgs classes.
    /// </summary>
    public interface ITessellateCmdArgs : IFingerprintBasedArgs, IActionIdAuthority, IFingerprintable
    {
        double FacetAngle { get; set; }
        double FacetChordHeight { get; set; }
        double FacetMaxSize { get; set; }

        #region Mesh Optimization
        double MeshOptimizationPolygons { get; set; }
        double MeshOptimizationSmoothing { get; set; }
        bool MeshOptimizationPreserveColorBoundaries { get; set; }
        double MeshOptimizationMinHoleSize { get; set; }
        double MeshOptimizationMaxHoleSize { get; set; }
        double MeshOptimizationHolePlanarAngleTolerance { get; set; }
        #endregion
        bool IncorporateClippingPlanes { get; set; }
        bool JoinVertexData { get; set; }
        bool IgnoreFaceColors { get; set; }
        TessellationType TessellateType { get; set; }
    }
}
