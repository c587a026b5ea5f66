/*
 * Keeps the inspection plan as one ordered list of records, where a record's ParentId links it to
 * its parent and new children are placed right after the parent's existing ones. Removal takes
 * direct children along, and a move carries the source and its children as one block. Camera
 * settings are copied on the way in and again on Clone, so a stored capture does not follow later
 * changes to the caller's camera. The XML holds one Characteristic element per record in list
 * order, so reading rebuilds the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The recipe's inspection plan: its characteristics in order, a child right after its
    /// parent and siblings. In a recipe: Action isAutomation="..." holding one
    /// Characteristic id="..." parentId="..." element per characteristic, with its Associations,
    /// Details, Balloon and Camera (InspectionPlanningRecord).
    /// </summary>
    [Serializable]
    public class InspectionPlanningCmdArgs : CadCommandArgs, IInspectionPlanningCmdArgs
    {
        /// <summary>
        /// List order is the plan order, and the insert and move logic counts on children following
        /// their parent.
        /// </summary>
        private List<InspectionPlanningRecord> records = new List<InspectionPlanningRecord>();

        public InspectionPlanningCmdArgs(string commandName) : base(commandName)
        {
        }

        public IEnumerable<InspectionPlanningRecord> UserDefinedInspectionPlan => records;

        /// <summary>
        /// Some query generates characteristics into this plan.
        /// </summary>
        public bool IsAutomation { get; set; }

        /// <summary>
        /// Returns null when no record has the id.
        /// </summary>
        public InspectionPlanningRecord GetRecord(Guid id) => records.FirstOrDefault(r => r.Id == id);

        /// <summary>
        /// A characteristic with a parent goes after the parent's last child.
        /// </summary>
        public Guid AddInspectionCharacteristic(Guid parentId, IEnumerable<InspectionPlanningRecordAssociation> associations, InspectionPlanningDetails details, ICameraSettings capturedCameraSettings)
        {
            // A new Guid is minted for each call, and the user-specified position starts unset
            // (null).
            var record = new InspectionPlanningRecord(Guid.NewGuid(), parentId, associations, details, null, CopyOf(capturedCameraSettings));
            // Example: with [P, C1, C2, Q] where C1 and C2 are children of P, parentIndex is 0 and
            // two records name P as parent, so the new child goes in at 0 + 1 + 2 = 3, between C2
            // and Q.
            int parentIndex = records.FindIndex(r => r.Id == parentId);
            // Guid.Empty, or a parent that is not in the plan, puts the record at the end.
            if (parentId == Guid.Empty || parentIndex < 0)
                records.Add(record);
            else
                records.Insert(parentIndex + 1 + records.Count(r => r.ParentId == parentId), record);
            return record.Id;
        }

        private static CameraSettings CopyOf(ICameraSettings camera)
        {
            // A null camera gives default settings rather than null.
            var copy = new CameraSettings();
            if (camera != null)
                copy.CopySettingsFrom(camera);
            return copy;
        }

        /// <summary>
        /// The characteristic goes with its children.
        /// </summary>
        public void RemoveCharacteristic(Guid id) => records.RemoveAll(r => r.Id == id || r.ParentId == id);

        public void UpdateCharacteristicAssociations(Guid id, IEnumerable<InspectionPlanningRecordAssociation> associations, ICameraSettings cameraSettings)
        {
            // Find throws ArgumentException for an unknown id, unlike GetRecord.
            var record = Find(id);
            record.Associations = associations;
            record.CapturedCameraSettings = CopyOf(cameraSettings);
        }

        public void UpdateCharacteristicDetails(Guid id, InspectionPlanningDetails details) => Find(id).Details = details;

        /// <summary>
        /// Every record's lightweight counter goes up; the heavyweight counter goes up only when
        /// includeHeavyUpdates is true.
        /// </summary>
        public void IncrementAllRecordsUpdateCounter(bool includeHeavyUpdates)
        {
            foreach (var record in records)
            {
                record.LightweightUpdateCounter++;
                if (includeHeavyUpdates)
                    record.HeavyweightUpdateCounter++;
            }
        }

        /// <summary>
        /// The balloon's Id must be a characteristic id, or Find throws.
        /// </summary>
        public void UpdateCharacteristicBalloonLocation(IBalloon balloon) => Find(balloon.Id).UserSpecifiedPosition = balloon.Position;

        public void Clear() => records.Clear();

        /// <summary>
        /// The source characteristic, with its children, takes the place of the target.
        /// </summary>
        public void ReorderInspectionCharacteristics(Guid sourceCharacteristicId, Guid targetCharacteristicId)
        {
            // The block is collected in list order, so moved[0] is whichever of the source and its
            // children comes first in the list.
            var moved = records.Where(r => r.Id == sourceCharacteristicId || r.ParentId == sourceCharacteristicId).ToList();
            var target = GetRecord(targetCharacteristicId);
            // Nothing happens for an unknown source or target, or when the target is the source or
            // one of its children.
            if (moved.Count == 0 || target == null || moved.Contains(target))
                return;
            // The direction is taken before removal, because removing the block shifts the
            // indexes.
            bool down = records.IndexOf(target) > records.IndexOf(moved[0]);
            records.RemoveAll(moved.Contains);
            int index = records.IndexOf(target);
            // Moving down lands after the target and its children; moving up lands at the target.
            // Example: for [A, A1, B, B1, C], moving A onto B gives down = true; removal leaves
            // [B, B1, C], B sits at 0 with one child, so the block goes in at 2, giving [B, B1, A,
            // A1, C].
            if (down)
                index += 1 + records.Count(r => r.ParentId == target.Id);
            records.InsertRange(index, moved);
        }

        private InspectionPlanningRecord Find(Guid id) =>
            GetRecord(id) ?? throw new ArgumentException("The inspection plan has no characteristic " + id + ".", nameof(id));

        public override ICommandArgs Clone()
        {
            var clone = (InspectionPlanningCmdArgs)base.Clone();
            // Each record is rebuilt with its own camera copy; associations, details and position
            // are passed along as they are.
            clone.records = records.Select(r => new InspectionPlanningRecord(r.Id, r.ParentId, r.Associations, r.Details, r.UserSpecifiedPosition, CopyOf(r.CapturedCameraSettings))).ToList();
            return clone;
        }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            // Any text other than exactly "true" reads as false; the writer's XmlConvert gives
            // "true" or "false".
            IsAutomation = reader.GetAttribute("isAutomation") == "true";
            // Clearing here makes a read replace the plan instead of adding to it.
            records.Clear();
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            if (reader.LocalName != "Characteristic")
                return false;
            // Both attributes are required, because new Guid throws on a missing or malformed
            // value.
            records.Add(InspectionPlanningRecord.ReadXml(new Guid(reader.GetAttribute("id")), new Guid(reader.GetAttribute("parentId")), reader, fingerprintCatalog));
            // MoveToContent skips whitespace so that ReadEndElement finds the Characteristic end
            // tag.
            reader.MoveToContent();
            reader.ReadEndElement();
            return true;
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            // XmlConvert writes lowercase "true" or "false", the form that ReadXmlAttributes
            // checks for.
            writer.WriteAttributeString("isAutomation", XmlConvert.ToString(IsAutomation));
            foreach (var record in records)
            {
                writer.WriteStartElement("Characteristic");
                writer.WriteAttributeString("id", record.Id.ToString());
                writer.WriteAttributeString("parentId", record.ParentId.ToString());
                record.WriteXml(writer, fingerprintCatalog);
                writer.WriteEndElement();
            }
        }
    }
}
