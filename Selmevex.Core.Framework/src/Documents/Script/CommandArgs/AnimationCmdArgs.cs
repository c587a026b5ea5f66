/*
 * Carries one animation sequence through recipe XML. ReadXmlAttributes must run first because it
 * creates the sequence, with a frames list holding a single null. ReadXmlElement then inserts each
 * Frame in front of that null, so frames keep their file order and the null stays last. Every
 * other member skips null frames and works on each frame's contained view.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One animation sequence of the recipe. In a recipe: Action sequenceId="..." name="..."
    /// column="..." key="..." (the process step it is bound to) holding a Frame name="..."
    /// time="..." useThisCamera="..." element per frame, with the Camera of its view, a Show
    /// fp="..." element per occurrence shown, and its Placement and Color elements. A recipe of
    /// an older form may name the work instruction table (workInstructionTableId).
    /// </summary>
    [Serializable]
    public class AnimationCmdArgs : CadCommandArgs, IAnimationCmdArgs
    {
        public AnimationCmdArgs(string commandName) : base(commandName)
        {
        }

        public IAnimationSequence Sequence { get; set; }

        /// <summary>
        /// Stays InvalidId unless the recipe names a table, and only then is it written back.
        /// </summary>
        public DynamicAttributeId LegacyWorkInstructionTableId { get; private set; } = DynamicAttributeId.InvalidId;

        /// <summary>
        /// Empty when there is no sequence, so the two fingerprint methods below then do nothing.
        /// </summary>
        private INamedView[] Views => Sequence?.Frames.Where(f => f != null).Select(f => f.ContainedView).ToArray() ?? new INamedView[0];

        public void FixFingerprintEntityIds(ICadProduct product)
        {
            foreach (var view in Views)
                view.FixFingerprintEntityIds(product);
        }

        public void AddMissingFingerprintInformation(ICadProduct product)
        {
            foreach (var view in Views)
                view.AddMissingFingerprintInformation(product);
        }

        public override ICommandArgs Clone()
        {
            var clone = (AnimationCmdArgs)base.Clone();
            // The sequence id is kept. The owner document comes from the first non-null frame's
            // view, and is null when there are no frames. A null sequence stays null in the clone.
            clone.Sequence = Sequence?.DeepCopyAndPreserveId(Sequence.Frames.FirstOrDefault(f => f != null)?.ContainedView.OwnerCadDoc);
            return clone;
        }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string tableId = reader.GetAttribute("workInstructionTableId");
            if (!string.IsNullOrEmpty(tableId))
                LegacyWorkInstructionTableId = new DynamicAttributeId(tableId);
            string key = reader.GetAttribute("key");
            // A missing key gives a null key value rather than a linking text, and a missing
            // column is passed as null.
            Sequence = new AnimationSequence(new AnimationSequenceId(reader.GetAttribute("sequenceId")), reader.GetAttribute("name"),
                new ObservableCollection<IAnimationFrame> { null }, new KeyCellBinding(reader.GetAttribute("column"), key == null ? null : new LinkingText(key)));
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            // Only Frame elements are consumed here; any other element returns false.
            if (reader.LocalName != "Frame")
                return false;
            // The view starts from fixed values, and ReadViewContent then fills it from the
            // Frame's child elements.
            var view = new NamedView(reader.GetAttribute("name"), RenderMode.Shaded, 0, null, null);
            // The time is parsed in the invariant culture to match the write, and double.Parse
            // throws when it is missing or not a number. UseThisCamera is true only for the exact
            // text "true", which is what XmlConvert writes.
            var frame = new AnimationFrame(view)
            {
                Time = double.Parse(reader.GetAttribute("time"), NumberStyles.Float, CultureInfo.InvariantCulture),
                UseThisCamera = reader.GetAttribute("useThisCamera") == "true"
            };
            SceneXml.ReadViewContent(reader, view, fingerprintCatalog);
            // For example, starting from [null], the first frame goes in at index 0, giving [f1,
            // null], and the second at index 1, giving [f1, f2, null].
            Sequence.Frames.Insert(Sequence.Frames.Count - 1, frame);
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            writer.WriteAttributeString("sequenceId", Sequence.Id.ToString());
            // Sequence must be set before writing. A null name is written as empty text.
            writer.WriteAttributeString("name", Sequence.Name ?? "");
            var binding = Sequence.WorkInstructionBinding;
            // Column and key are written only when present, so absent ones read back as null.
            if (binding.ColumnName != null)
                writer.WriteAttributeString("column", binding.ColumnName);
            if (binding.KeyValue != null)
                writer.WriteAttributeString("key", binding.KeyValue.ToString());
            if (LegacyWorkInstructionTableId != DynamicAttributeId.InvalidId)
                writer.WriteAttributeString("workInstructionTableId", LegacyWorkInstructionTableId.ToCompressedString());
            // The trailing null placeholder is not written.
            foreach (var frame in Sequence.Frames.Where(f => f != null))
            {
                var view = frame.ContainedView;
                writer.WriteStartElement("Frame");
                writer.WriteAttributeString("name", view.Name ?? "");
                writer.WriteAttributeString("time", frame.Time.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("useThisCamera", XmlConvert.ToString(frame.UseThisCamera));
                SceneXml.WriteViewContent(writer, view, fingerprintCatalog);
                writer.WriteEndElement();
            }
        }
    }
}
