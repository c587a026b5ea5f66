/*
 * Carries the inputs and outputs of one mesh crunch step (MeshCrunchInfo) and the tessellation and
 * optimization settings it uses (MeshControls). MeshControls turns its settings into process-key
 * strings. MakeProcessKey describes tessellation, and MakeCrunchedProcessKeyForCache appends the
 * crunch settings to a source key supplied through the write-only SourceProcessKey property.
 */
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;
using System;

namespace Selmevex.Core.Framework.Primitives.Mesh
{
    public class MeshCrunchInfo
    {
        public MeshControls MeshSettings { get; set; }
        public PartMesh InMesh { get; set; }
        public PartMesh MeshToCrunch { get; set; }
        public PartMesh OutMesh { get; set; }
        public Documents.ICadPart Part { get; set; }
        public uint TimeStamp { get; set; }
        public bool IsDoubleSided { get; set; }
        public IOutputArgs Result { get; set; }
        public int ExpectedPolyReductionDueToRemoveHoles { get; set; }
    }

    [Serializable]
    public class MeshControls
    {
        /// <summary>
        /// Stores every argument unchanged except the preserve-colour flag, which becomes 1 or 0.
        /// </summary>
        public MeshControls(double inFacetAngle, double inChordHeight, double inMaxFacetSize, TessellationType inTessellationType, double inMeshOptimizationPolygons, double inMeshOptimizationSmoothing, bool inMeshOptimizationPreserveColorBoundaries, double inMeshOptimizationMinHoleSize, double inMeshOptimizationMaxHoleSize, double meshOptimizationHolePlanarAngleTolerance, EMeshGeneration inMeshGeneration, bool inMeshHeuristic, bool inIncorporateClippingPlanes, bool joinVertexData, bool ignoreFaceColors)
        {
            FacetAngle = inFacetAngle;
            ChordHeight = inChordHeight;
            MaxFacetSize = inMaxFacetSize;
            TessellateType = inTessellationType;
            MeshOptimizationPercent = inMeshOptimizationPolygons;
            SmoothAngle = inMeshOptimizationSmoothing;
            PreserveColorBoundaries = inMeshOptimizationPreserveColorBoundaries == true ? 1 : 0;
            MinHoleSize = inMeshOptimizationMinHoleSize;
            MaxHoleSize = inMeshOptimizationMaxHoleSize;
            MeshOptimizationHolePlanarAngleTolerance = meshOptimizationHolePlanarAngleTolerance;
            MeshGeneration = inMeshGeneration;
            MeshHeuristic = inMeshHeuristic;
            IncorporateClippingPlanes = inIncorporateClippingPlanes;
            JoinVertexData = joinVertexData;
            IgnoreFaceColors = ignoreFaceColors;
        }

        /// <summary>
        /// Defaults are zero tessellation tolerances, 50 percent optimization, a smoothing angle of
        /// 30, and hole sizes from 0 to 1 (so RemoveHoles is true); CacheMesh stays false.
        /// </summary>
        public MeshControls()
        {
            FacetAngle = 0.0;
            ChordHeight = 0.0;
            MaxFacetSize = 0.0;

            TessellateType = TessellationType.Brep;

            MeshOptimizationPercent = 50;
            SmoothAngle = 30;
            PreserveColorBoundaries = 0;
            MinHoleSize = 0.0;
            MaxHoleSize = 1.0;
            MeshGeneration = EMeshGeneration.SystemDefined;
            MeshHeuristic = true;
            MeshOptimizationHolePlanarAngleTolerance = 1.0;

            IncorporateClippingPlanes = false;
            JoinVertexData = false;
            IgnoreFaceColors = false;
        }

        /// <summary>
        /// Builds a space-separated key beginning " | Tessellate ". ChordHeight and MaxFacetSize
        /// are capped at inMaxLength, so ChordHeight 5 with inMaxLength 2 writes 2. FacetAngle and
        /// the capped values use invariant culture, while the other doubles use the current
        /// culture. JoinVertexData, IgnoreFaceColors and CacheMesh do not appear in the key.
        /// </summary>
        public string MakeProcessKey(double inMaxLength)
        {
            return " | Tessellate " + FacetAngle.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " +
                    ClampToMaxSize(ChordHeight, inMaxLength) + " " + ClampToMaxSize(MaxFacetSize, inMaxLength) + " " + ((int)TessellateType).ToString() + " " + MeshOptimizationPercent.ToString() +
                    " " + SmoothAngle.ToString() + " " + PreserveColorBoundaries.ToString() + " " + MinHoleSize.ToString() + " " + MaxHoleSize.ToString() + " " + MeshOptimizationHolePlanarAngleTolerance.ToString() + " " + MeshGeneration.ToString()
                    + " " + MeshHeuristic.ToString() + " " + IncorporateClippingPlanes.ToString();
        }

        /// <summary>
        /// Starts from SourceProcessKey, or an empty string when none was set, and appends the
        /// colour and hole settings; with the defaults and no source this gives " | Crunch 0 0 1
        /// 1".
        /// </summary>
        public string MakeCrunchedProcessKeyForCache()
        {
            string processKey = "";
            if (SourceProcessKey != null)
            {
                processKey = SourceProcessKey;
            }
            processKey += " | Crunch " + PreserveColorBoundaries.ToString() + " " + MinHoleSize.ToString()
                + " " + MaxHoleSize.ToString() + " " + MeshOptimizationHolePlanarAngleTolerance.ToString();
            return processKey;
        }

        private static string ClampToMaxSize(double inLength, double inMaxLength)
        {
            double clamped = inLength;
            if (inLength > inMaxLength)
            {
                clamped = inMaxLength;
            }
            return clamped.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public double FacetAngle { get; set; }

        public double ChordHeight { get; set; }

        public double MaxFacetSize { get; set; }

        public EMeshGeneration MeshGeneration { get; set; }

        public TessellationType TessellateType { get; set; }

        public double MeshOptimizationPercent { get; set; }

        public double SmoothAngle { get; set; }
        /// <summary>
        /// Holds 1 to preserve colour boundaries and 0 otherwise, and is written as that digit in
        /// both process keys.
        /// </summary>
        public int PreserveColorBoundaries { get; set; }

        public double MinHoleSize { get; set; }

        public double MaxHoleSize { get; set; }

        /// <summary>
        /// True whenever the hole-size range is non-empty, as with the defaults of 0 and 1.
        /// </summary>
        public bool RemoveHoles => MaxHoleSize > MinHoleSize;

        public double MeshOptimizationHolePlanarAngleTolerance { get; set; }

        public bool MeshHeuristic { get; set; }
        public bool CacheMesh { get; set; }
        /// <summary>
        /// Readable only inside this class, where it prefixes the crunch key.
        /// </summary>
        public string SourceProcessKey { private get; set; }
        public bool IncorporateClippingPlanes { get; set; }
        public bool JoinVertexData { get; set; }
        public bool IgnoreFaceColors { get; set; }
    }
}
