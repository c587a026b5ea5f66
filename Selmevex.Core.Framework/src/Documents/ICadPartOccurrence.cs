using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part occurrence contains metadata that applies to an instance of a part in an assembly.  It can
    /// also be used to override individual attributes like opacity, polygonal fill, tessellation control, single color,
    /// and symmetry/mirror.
    /// </summary>
    public interface ICadPartOccurrence : ICadComponentOccurrence
    {
        /// <summary>
        /// PartOccurrences are referenced parts that can be styled in different ways.  They
        /// do not store data that is worth merging to another graph if they are already in a graph.
        /// </summary>
        ICadPart ReferencedPart { get; }

        /// <summary>
        /// This method provides the indirect data to the caller for the mesh associated with the part occurrence.
        /// If any overrides are specified the data will be manufactured.  Sometimes manufactured data is cached
        /// in a display engine tree.  
        /// </summary>
        PartMesh GetMesh();

        /// <summary>
        /// This method IS NOT to be called outside of the doc engine for performance reasons.
        /// We've seen scenarios where the full expansion of a mesh takes planet beters of space.
        /// This allows direct access to the reduced state for duplication into optimized parts.
        /// </summary>
        ICadSharableMeshData GetSharableMesh();

        /// <summary>
        /// Counts user-defined polygons as seen through this occurrence, which can differ from the
        /// referenced part's own count when overrides apply.
        /// </summary>
        int CountUserDefinedPolygonsForPartInstance();

       
        /// <summary>
        /// Get/Set the total overridden color for this part.  This color includes the effect of matrix
        /// changes as well.
        /// </summary>
        Color4f OverrideColor { get; set; }

        /// <summary>
        /// Temporary override color for highlighting zones.  Overrides other
        /// coloring features (ie OverrideColor, Style Overrides.)
        /// </summary>
        Color4f ViewOverrideColor { get; set; }

        /// <summary>
        /// This method computes the override color to display based on occured styling operations
        /// and the input criteria of WhatToFetch.
        /// </summary>
        Color4f OverrideColorToDisplay { get; }



        /// <summary>
        /// Because this value can both show 'unset' as well as bare float values it is not a
        /// float but a float? Yes, embrace 'the lobster bisque'.
        /// 
        /// This provides one-shot 'visualization change' that does not go through the normal setcolor sequence.
        /// The long story of why this is so handy and not built in 'nested-ly' in the setcolor sequence is one
        /// of the lost tales of Mojo.
        /// 
        ///          |Over | Trans | Color
        /// 'Normal' |0.0  | 0.0   | Part
        /// 'Zoned'  |0.0  | 1.0   | Part
        /// 'Filtered'|0.0 | 0.0   | n/a
        /// 
        /// setoverride(n/a) for Filtered
        /// settrans(0.0) for Zoned
        /// 
        /// </summary>
        float? QueryViewOverrideOpacity{ get; set; }

        /// <summary>
        /// This method computes the color to use when rendering an occurrence based on the current
        /// overrides.
        /// </summary>
        float? OverrideOpacityToDisplay{ get; }

        /// <summary>
        /// Transient query indicator for 3D view animation (occurrence will also need the style flash category and some color 
        /// to get animated in 3D, see RatsCadDocument.ToggleStyleFlash). I just need to know where my tardy occurrence threads are.
        /// Default is false.
        /// </summary>
        bool ViewFlashing { get; set; }

        /// <summary>
        /// Client is responsible for de/serializing this guy.
        /// </summary>
        int BodyOccurrenceIdToSupportLegacyStylePartOccurrence { get; set; }


    }

}
