using System.Data;
using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An ordered run of evaluated frames for one process step. The indexer and the enumeration
    /// both follow the order in which frames were added.
    /// </summary>
    public interface IEvaluatedAnimationSequence : IEnumerable<IEvaluatedAnimationFrame>
    {
        /// <summary>
        /// A unique ID for an animation sequence.
        /// </summary>
        AnimationSequenceId Id { get; }

        /// <summary>
        /// Number of frames in the sequence
        /// </summary>
        int FrameCount { get; }

        /// <summary>
        /// The name, for UI display only
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The first frame in this sequence that does not have a null current part.
        /// </summary>
        IEvaluatedAnimationFrame FirstValidFrame { get; }

        /// <summary>
        /// Gets the key cell binding to the process step for this evaluated sequence.
        /// </summary>
        KeyCellBinding WorkInstructionBinding { get; }

        /// <summary>
        /// Gets the tabular data row to the process step for this evaluated sequence.
        /// </summary>
        DataRow WorkInstructionRow { get; }

        /// <summary>
        /// Appends a frame at the end. FrameCount and the indexer then include it.
        /// </summary>
        void AddFrame(IEvaluatedAnimationFrame frame);

        /// <summary>
        /// Indexer for frames
        /// </summary>
        IEvaluatedAnimationFrame this[int frameIndex] { get; }

        /// <summary>
        /// Provides a deep copy of the evaluated animation sequence. Needed for concurency.
        /// </summary>
        IEvaluatedAnimationSequence DeepCopy();

        /// <summary>
        /// Finds a frame for the given view id or returns the first frame.
        /// </summary>
        /// <param name="containedViewId">The view id</param>
        /// <returns>The frame</returns>
        IEvaluatedAnimationFrame GetFrame(ViewId containedViewId);
    }
}
