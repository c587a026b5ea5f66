/*
 * Keeps an ordered list of animation frames and the table cell it is bound to, and turns changes
 * of either into a single SequenceChanged notification. The constructor subscribes to every frame
 * already in the collection and to the collection itself. Frames_CollectionChanged then keeps the
 * per-frame subscriptions in step with inserts and removals. Frame_PropertyChanged forwards each
 * frame edit except IsDirty. Copies rebuild the collection frame by frame, and the null entries
 * are carried over unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// An animation of a process step: its frames in order, and the step it belongs to (a cell of
    /// the work instruction table). The last entry of Frames is null, the place where the user
    /// adds a frame. A change of the frames, or of a frame other than its display state, raises
    /// SequenceChanged.
    /// </summary>
    public class AnimationSequence : IAnimationSequence
    {
        private string name;
        private PlayState playState;
        private KeyCellBinding workInstructionBinding;

        /// <summary>
        /// The passed collection is kept as Frames itself, not wrapped or rebuilt, so later edits
        /// by the caller also reach the handlers attached here.
        /// </summary>
        public AnimationSequence(AnimationSequenceId id, string name, ObservableCollection<IAnimationFrame> frames, KeyCellBinding workInstructionBinding)
        {
            Id = id;
            this.name = name;
            this.workInstructionBinding = workInstructionBinding;
            Frames = frames;
            // Null entries, such as the trailing place where a frame is added, have no
            // PropertyChanged to subscribe to.
            foreach (var frame in frames.Where(f => f != null))
                frame.PropertyChanged += Frame_PropertyChanged;
            frames.CollectionChanged += Frames_CollectionChanged;
        }

        public event EventHandler<AnimationSequenceChangedEventArgs> SequenceChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public AnimationSequenceId Id { get; }

        public string Name { get => name; set => Set(ref name, value); }

        public ObservableCollection<IAnimationFrame> Frames { get; }

        public PlayState PlayState { get => playState; set => Set(ref playState, value); }

        public KeyCellBinding WorkInstructionBinding
        {
            get => workInstructionBinding;
            set
            {
                // An unchanged binding raises neither event. A real change raises PropertyChanged
                // and then SequenceChanged, whose frame argument is null because no frame is
                // involved.
                if (workInstructionBinding == value)
                    return;
                workInstructionBinding = value;
                OnPropertyChanged();
                SequenceChanged?.Invoke(this, new AnimationSequenceChangedEventArgs(nameof(WorkInstructionBinding), null));
            }
        }

        /// <summary>
        /// UpdateCounter changes only through IncrementUpdateCounter, and neither event is raised
        /// for it.
        /// </summary>
        public int UpdateCounter { get; private set; }

        public void IncrementUpdateCounter() => UpdateCounter++;

        /// <summary>
        /// Null entries are skipped. The first frame whose view has this id wins, and null is
        /// returned when none matches.
        /// </summary>
        public IAnimationFrame GetFrame(ViewId containedViewId) => Frames.FirstOrDefault(f => f != null && f.ContainedView.ViewId == containedViewId);

        /// <summary>
        /// When no frame matches, IndexOf receives null and returns the index of the first null
        /// entry, or -1 if the collection holds none.
        /// </summary>
        public int GetFrameIndex(ViewId containedViewId) => Frames.IndexOf(GetFrame(containedViewId));

        /// <summary>
        /// The copy, with a view of its own, goes right after the frame.
        /// </summary>
        public void InsertDuplicateFrame(ViewId containedViewId, string newFrameName)
        {
            var frame = GetFrame(containedViewId);
            if (frame == null)
                return;
            // The copy is placed in the document of the original frame's view, and false means it
            // does not keep the original frame's ids.
            var copy = frame.DeepCopy(frame.ContainedView.OwnerCadDoc, false);
            copy.ContainedViewName = newFrameName;
            // Inserting raises CollectionChanged, which subscribes to the copy and raises
            // SequenceChanged. For a frame at index 2, the copy lands at index 3.
            Frames.Insert(Frames.IndexOf(frame) + 1, copy);
        }

        public IAnimationSequence DeepCopy(ICadDocument document) => Copy(document, AnimationSequenceId.NewId(), false);

        public IAnimationSequence DeepCopyAndPreserveId(ICadDocument document) => Copy(document, Id, true);

        /// <summary>
        /// Null entries pass through the null-conditional call, so the copy keeps the trailing
        /// placeholder. The copy shares the name and the binding value.
        /// </summary>
        private IAnimationSequence Copy(ICadDocument document, AnimationSequenceId id, bool preserveFrameIds) =>
            new AnimationSequence(id, name, new ObservableCollection<IAnimationFrame>(Frames.Select(f => f?.DeepCopy(document, preserveFrameIds))), workInstructionBinding);

        private void Frames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are unsubscribed first and new ones subscribed. OfType drops null entries,
            // and a missing list counts as empty.
            foreach (var frame in e.OldItems?.OfType<IAnimationFrame>() ?? Enumerable.Empty<IAnimationFrame>())
                frame.PropertyChanged -= Frame_PropertyChanged;
            foreach (var frame in e.NewItems?.OfType<IAnimationFrame>() ?? Enumerable.Empty<IAnimationFrame>())
                frame.PropertyChanged += Frame_PropertyChanged;
            // The reported frame is the first new frame, or the first removed one when nothing was
            // added. It is null when only null entries moved.
            var changed = (e.NewItems ?? e.OldItems)?.OfType<IAnimationFrame>().FirstOrDefault();
            SequenceChanged?.Invoke(this, new AnimationSequenceChangedEventArgs(nameof(Frames), changed));
        }

        private void Frame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsDirty changes do not count as a change of the sequence; every other frame property
            // is forwarded with the frame as argument.
            if (e.PropertyName == nameof(IAnimationFrame.IsDirty))
                return;
            SequenceChanged?.Invoke(this, new AnimationSequenceChangedEventArgs(e.PropertyName, (IAnimationFrame)sender));
        }

        /// <summary>
        /// Equal values raise no event, and the property name comes from the calling setter.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
