using System.Collections.Generic;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A read-only result of resolving a named view against the model. It answers visibility,
    /// placement and override questions per entity, not per fingerprint.
    /// </summary>
    public interface IEvaluatedNamedView
    {
        /// <summary>
        /// Determines if an entity is visible to the default occurrence.  
        /// </summary>
        /// <returns>True if entity is visible, false otherwise (including if entity does not exist)</returns>
        bool IsOccurrenceVisible(ICadEntity entity);

        /// <summary>
        /// Fetches the position and orientation info for a given entity.
        /// </summary>
        PlacementInfo GetPlacement(ICadEntity entity);

        /// <summary>
        /// Returns an enumerable of all the placement metadata stored in this view as a key/value pair.
        /// </summary>
        IEnumerable<KeyValuePair<ICadEntity, PlacementInfo>> GetPlacement();

        /// <summary>
        /// All color override for entities in this view.
        /// </summary>
        IEnumerable<KeyValuePair<ICadEntity, Color4f>> GetAllColorOverrides();

        /// <summary>
        /// All opacity overrides for entities in this view.
        /// </summary>
        IEnumerable<KeyValuePair<ICadEntity, float>> GetAllOpacityOverrides();

        /// <summary>
        /// All viewable entities in this view
        /// </summary>
        List<ICadEntity> GetAllViewableOccurrences();

        /// <summary>
        /// Get a dictionary of entity and whether it is visible in this view after applying collapse rules.
        /// </summary>
        /// <returns>A dictionary of entity and bool</returns>
        Dictionary<ICadEntity, bool> GetOptimizedVisibleOccurrences();

        /// <summary>
        /// Gets the hide show visibility status of this occurrence.
        /// This does not take collapsing into account.
        /// </summary>
        /// <param name="occurrence">The occurrence to query</param>
        /// <returns>The visibility status</returns>
        EHideFlag GetVisibility(ICadOccurrence occurrence);

        /// <summary>
        /// Gets the visible entities bounding box
        /// </summary>
        /// <returns>The bounding box</returns>
        BBox GetVisibleEntitiesBbox();

        /// <summary>
        /// Unlike GetOptimizedVisibleOccurrences, this returns a flat list with no per-entity flag.
        /// </summary>
        List<ICadEntity> GetAllVisibleOccurrences();
        /// <summary>
        /// Only entities that are wholly visible appear as keys, unlike the optimized map, which
        /// can also hold partly visible ones.
        /// </summary>
        Dictionary<ICadEntity, bool> GetOnlyFullyVisibleOccurrences();
        /// <summary>
        /// The flashing parts of this view, in the same set form as
        /// IEvaluatedAnimationFrame.FlashingSet.
        /// </summary>
        HashSet<ICadPartOccurrence> GetAllFlash();
    }
}
