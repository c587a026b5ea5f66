/*
 * An ordered, observable list of animation frames with a name, play state and work-instruction
 * binding. Frames are found by the ViewId of their contained view, either as an object or as an
 * index, and a frame can be duplicated under a new name. SequenceChanged and PropertyChanged
 * report changes, and UpdateCounter rises only through IncrementUpdateCounter. The two deep copies
 * differ in whether the id is kept.
 */
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Defines the public interface of an AnimationSequence.
    /// </summary>
    public interface IAnimationSequence : INotifyPropertyChanged
    {
        event EventHandler<AnimationSequenceChangedEventArgs> SequenceChanged;

        /// <summary>
        /// The id of this animation sequence.
        /// </summary>
        AnimationSequenceId Id { get; }

        string Name { get; set; }

        ObservableCollection<IAnimationFrame> Frames { get; }
        IAnimationSequence DeepCopy(ICadDocument document);
        IAnimationSequence DeepCopyAndPreserveId(ICadDocument document);

        PlayState PlayState { get; set; }
        KeyCellBinding WorkInstructionBinding { get; set; }

        IAnimationFrame GetFrame(ViewId containedViewId);
        int GetFrameIndex(ViewId containedViewId);
        void InsertDuplicateFrame(ViewId containedViewId, string newFrameName);

        void IncrementUpdateCounter();
        int UpdateCounter { get; }
    }
}
