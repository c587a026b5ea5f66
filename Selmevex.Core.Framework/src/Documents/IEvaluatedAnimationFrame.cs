using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Represents a single frame of an animation sequence that has been evaluated (i.e. shapes created and regenerated) by the CAD document.
    /// </summary>
    public interface IEvaluatedAnimationFrame
    {
        /// <summary>
        /// The time in seconds of this frame.
        /// </summary>
        double Time { get; }

        /// <summary>
        /// The camera settings corresponding to this frame.
        /// </summary>
        ICameraSettings CameraSettings { get; }

        /// <summary>
        /// Gets the list of entities to hide.
        /// </summary>
        IList<ICadEntity> EntitiesToHide { get; }

        /// <summary>
        /// Gets the list of entities to show.
        /// </summary>
        IList<ICadEntity> EntitiesToShow { get; }

        /// <summary>
        /// Gets a list of all the explicitly hidden occurrence ids.
        /// </summary>
        List<int> EntityIdsToHide { get; }

        /// <summary>
        /// Gets a list of all the hide per view occurrence ids
        /// </summary>
        List<int> EntityIdsToShow { get; }

        /// <summary>
        /// Returns a dictionary of all occurrences that were not visible from a parent.
        /// For example an EntityInView constructor.
        /// </summary>
        IDictionary<ICadEntity, ICadEntity> HiddenEntities { get; }

        /// <summary>
        /// Returns a dictionary of all occurrences that were not visible from a parent.
        /// For example an EntityInView constructor.
        /// </summary>
        IDictionary<ICadEntity, ICadEntity> EffectiveHiddenEntities { get; }

        /// <summary>
        /// Gets a list of matrice explosions per occurrence.
        /// </summary>
        IList<OccurrenceFullMatrixDetails> PlacementData { get; }

        /// <summary>
        /// Gets the original view of the frame.
        /// This was the view that was marked, tagged or queried to generate the sequence origionally.
        /// </summary>
        INamedView OriginalView { get; }

        /// <summary>
        /// Gets the limit-planes.
        /// </summary>
        IEnumerable<Plane3d> ClippingPlanes { get; }

        /// <summary>
        /// Make a deep copy of the evaluated frame
        /// </summary>
        /// <returns>deep copy of the evaluated frame</returns>
        IEvaluatedAnimationFrame DeepCopy();

        /// <summary>
        /// Per-part colour for this frame, keyed by occurrence; a part with no entry keeps its
        /// normal colour.
        /// </summary>
        IDictionary<ICadPartOccurrence, Color4f> ColorData { get; }

        /// <summary>
        /// Parts that flash in this frame. A HashSet, so a part is either in the set or not and is
        /// never listed twice.
        /// </summary>
        HashSet<ICadPartOccurrence> FlashingSet { get; }
    }
}
