/*
 * Resolves an animation sequence against a document into frames that can be played. The public
 * constructor walks the non-null frames in order and builds each EvaluatedAnimationFrame from
 * three things: the frame, the camera chosen for it and the previous evaluated frame. Each frame's
 * start placements are therefore the previous frame's end placements. A sequence keeps the product
 * it was built against, and uses it to find its row in the work instruction table. DeepCopy
 * duplicates the frames but shares the source, the product and the camera objects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Animation
{
    /// <summary>
    /// An animation sequence resolved against a document: a frame for each of its frames, in
    /// order. A frame that does not use its own camera keeps the camera of the frame before it;
    /// each frame moves the occurrences from their placements in the frame before (none for the
    /// first) to its own.
    /// </summary>
    public class EvaluatedAnimationSequence : IEvaluatedAnimationSequence
    {
        /// <summary>
        /// Holds evaluated frames only; null entries of the source sequence never reach this list.
        /// </summary>
        private readonly List<IEvaluatedAnimationFrame> frames = new List<IEvaluatedAnimationFrame>();
        /// <summary>
        /// The document's product, captured once at construction; WorkInstructionRow reads the
        /// table from it.
        /// </summary>
        private readonly ICadProduct product;

        public EvaluatedAnimationSequence(IAnimationSequence sequence, ICadDocument document)
        {
            Source = sequence;
            Id = sequence.Id;
            Name = sequence.Name;
            WorkInstructionBinding = sequence.WorkInstructionBinding;
            UpdateCounter = sequence.UpdateCounter;
            product = document.GetProduct();
            EvaluatedAnimationFrame previous = null;
            foreach (var frame in sequence.Frames.Where(f => f != null))
            {
                // Example: with A (no own camera, first), B (no own camera) and C (own camera), A
                // uses its own view, B takes A's evaluated camera and C uses its own view.
                var camera = frame.UseThisCamera || previous == null ? (ICameraSettings)frame.ContainedView : previous.CameraSettings;
                // The previous frame is passed in before previous is reassigned, so each frame
                // sees the one just built.
                previous = new EvaluatedAnimationFrame(frame, camera, new EvaluatedNamedView(frame.ContainedView, document, null), product, previous);
                frames.Add(previous);
            }
        }

        /// <summary>
        /// Frames are deep-copied, while Source and product are the same objects as in the
        /// original.
        /// </summary>
        private EvaluatedAnimationSequence(EvaluatedAnimationSequence other)
        {
            Source = other.Source;
            Id = other.Id;
            Name = other.Name;
            WorkInstructionBinding = other.WorkInstructionBinding;
            UpdateCounter = other.UpdateCounter;
            product = other.product;
            frames.AddRange(other.frames.Select(f => f.DeepCopy()));
        }

        /// <summary>
        /// The sequence evaluated.
        /// </summary>
        public IAnimationSequence Source { get; }

        public AnimationSequenceId Id { get; }
        public string Name { get; }
        public KeyCellBinding WorkInstructionBinding { get; }

        /// <summary>
        /// The sequence's UpdateCounter when it was evaluated.
        /// </summary>
        public int UpdateCounter { get; }

        public int FrameCount => frames.Count;

        /// <summary>
        /// Null only when the source had no non-null frames.
        /// </summary>
        public IEvaluatedAnimationFrame FirstValidFrame => frames.FirstOrDefault();

        /// <summary>
        /// The row of the document's work instruction table that the sequence is bound to.
        /// </summary>
        public DataRow WorkInstructionRow
        {
            get
            {
                var binding = WorkInstructionBinding;
                // The three out results are discarded. table is null when there is no product or
                // no ProcessPlanning, and IsValid then decides.
                var table = product?.ProcessPlanning?.GetWorkInstructionTable(product, out _, out _, out _);
                if (!binding.IsValid(table))
                    return null;
                // Each row's bound column value is converted with LinkingText.From and compared
                // with the key. The first match is returned, or null when none matches.
                return table.Rows.Cast<DataRow>().FirstOrDefault(r => Equals(LinkingText.From(r[binding.ColumnName]), binding.KeyValue));
            }
        }

        public IEvaluatedAnimationFrame this[int frameIndex] => frames[frameIndex];

        /// <summary>
        /// Appends without linking placements to the previous frame, so the caller supplies a frame
        /// already built.
        /// </summary>
        public void AddFrame(IEvaluatedAnimationFrame frame) => frames.Add(frame);

        public IEvaluatedAnimationSequence DeepCopy() => new EvaluatedAnimationSequence(this);

        /// <summary>
        /// Falls back to the first frame when no view id matches; the result is null only when
        /// there are no frames.
        /// </summary>
        public IEvaluatedAnimationFrame GetFrame(ViewId containedViewId) =>
            frames.FirstOrDefault(f => f.OriginalView?.ViewId == containedViewId) ?? frames.FirstOrDefault();

        public IEnumerator<IEvaluatedAnimationFrame> GetEnumerator() => frames.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A frame resolved against a document: what it shows and hides, the moves of the
    /// occurrences placed in it or in the frame before, its camera, clipping, colours and
    /// flashing parts.
    /// </summary>
    public class EvaluatedAnimationFrame : IEvaluatedAnimationFrame
    {
        /// <summary>
        /// Builds the frame from the view's visibility, colours, flashing set and placements, and
        /// takes the start placements from previous.
        /// </summary>
        public EvaluatedAnimationFrame(IAnimationFrame frame, ICameraSettings camera, IEvaluatedNamedView view, ICadProduct product, IEvaluatedAnimationFrame previous)
        {
            Time = frame.Time;
            // Settings are taken into a fresh CameraSettings, so the frame's camera is a separate
            // object from the view or frame it came from.
            var cameraSettings = new CameraSettings();
            cameraSettings.CopySettingsFrom(camera);
            CameraSettings = cameraSettings;
            OriginalView = frame.ContainedView;
            ClippingPlanes = frame.ContainedView.ClippingPlanes.ToList();
            var occurrences = product.AllOccurrencesExceptRoot;
            // Every occurrence except the root falls into exactly one of the two lists, by the
            // view's visibility test.
            EntitiesToShow = occurrences.Where(view.IsOccurrenceVisible).Cast<ICadEntity>().ToList();
            EntitiesToHide = occurrences.Where(o => !view.IsOccurrenceVisible(o)).Cast<ICadEntity>().ToList();
            // Needs distinct entities; ToDictionary throws on a repeated key.
            HiddenEntities = EntitiesToHide.ToDictionary(e => e, e => e);
            // Colour overrides keyed by anything other than a part occurrence are dropped.
            ColorData = view.GetAllColorOverrides().Where(c => c.Key is ICadPartOccurrence).ToDictionary(c => (ICadPartOccurrence)c.Key, c => c.Value);
            FlashingSet = view.GetAllFlash();

            // Start placements are the previous frame's end placements, keyed by occurrence; the
            // first frame starts from an empty map.
            var from = previous?.PlacementData.ToDictionary(p => (ICadEntity)p.Occurrence, p => p.PlacementTo) ?? new Dictionary<ICadEntity, PlacementInfo>();
            var to = view.GetPlacement().ToDictionary(p => p.Key, p => p.Value);
            // Example: previous places X and Y, and this view places Y and Z. The result is X
            // (previous to default), Y (previous to this view) and Z (default to this view); keys
            // that are not component occurrences are dropped.
            PlacementData = from.Keys.Union(to.Keys).OfType<ICadComponentOccurrence>()
                .Select(o => new OccurrenceFullMatrixDetails(o, from.TryGetValue(o, out var f) ? f : new PlacementInfo(), to.TryGetValue(o, out var t) ? t : new PlacementInfo()))
                .ToList();
        }

        /// <summary>
        /// Lists, dictionaries and placement entries are duplicated, while CameraSettings and
        /// OriginalView are the same objects as in other.
        /// </summary>
        private EvaluatedAnimationFrame(EvaluatedAnimationFrame other)
        {
            Time = other.Time;
            CameraSettings = other.CameraSettings;
            OriginalView = other.OriginalView;
            ClippingPlanes = other.ClippingPlanes.ToList();
            EntitiesToShow = other.EntitiesToShow.ToList();
            EntitiesToHide = other.EntitiesToHide.ToList();
            HiddenEntities = new Dictionary<ICadEntity, ICadEntity>(other.HiddenEntities);
            ColorData = new Dictionary<ICadPartOccurrence, Color4f>(other.ColorData);
            FlashingSet = new HashSet<ICadPartOccurrence>(other.FlashingSet);
            PlacementData = other.PlacementData.Select(p => p.DeepCopy()).ToList();
        }

        public double Time { get; }
        public ICameraSettings CameraSettings { get; }
        public IList<ICadEntity> EntitiesToHide { get; }
        public IList<ICadEntity> EntitiesToShow { get; }
        /// <summary>
        /// Both id lists are rebuilt on every read.
        /// </summary>
        public List<int> EntityIdsToHide => EntitiesToHide.Select(e => e.Id).ToList();
        public List<int> EntityIdsToShow => EntitiesToShow.Select(e => e.Id).ToList();

        /// <summary>
        /// Each occurrence the frame hides, keyed by itself.
        /// </summary>
        public IDictionary<ICadEntity, ICadEntity> HiddenEntities { get; }

        /// <summary>
        /// Returns the same dictionary as HiddenEntities.
        /// </summary>
        public IDictionary<ICadEntity, ICadEntity> EffectiveHiddenEntities => HiddenEntities;
        public IList<OccurrenceFullMatrixDetails> PlacementData { get; }
        public INamedView OriginalView { get; }
        public IEnumerable<Plane3d> ClippingPlanes { get; }
        public IDictionary<ICadPartOccurrence, Color4f> ColorData { get; }
        public HashSet<ICadPartOccurrence> FlashingSet { get; }

        public IEvaluatedAnimationFrame DeepCopy() => new EvaluatedAnimationFrame(this);
    }
}
