/*
 * Holds a recipe's process plan in three parts: a user-defined DataTable of steps, a list of
 * occurrence-to-step assignments by fingerprint, and per-step scene information keyed by step
 * name. Assigning first removes any earlier assignment of the same occurrence to the same step, so
 * the list holds at most one entry per pair. SetAdditionalSceneInfo turns evaluated scene data,
 * which refers to live occurrences, into a stored form that refers to them by fingerprint, with
 * copied camera and placement data. When an action is read, ReadXmlAttributes first resets all
 * three parts, and then Step, Assignment and Scene children fill them; writing emits them in that
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The recipe's process plan: which table lists the process steps (a workspace table
    /// attribute, or the user-defined table kept here), the occurrences assigned to each step
    /// (added, or removed when not additive), and the scene kept for a step. In a recipe: Action
    /// tableId="..." holding Step name="..." level="..." description="..." rows of the
    /// user-defined table, Assignment step="..." occurrence="..." additive="..." elements, and a
    /// Scene step="..." element per step with its Camera, Visible fp="..." child occurrences,
    /// Placement and Color elements.
    /// </summary>
    [Serializable]
    public class ProcessPlanningCmdArgs : CadCommandArgs, IProcessPlanningCmdArgs
    {
        /// <summary>
        /// One entry of the assignment list; it is a mutable class, so Clone builds new instances
        /// rather than sharing them.
        /// </summary>
        [Serializable]
        private class Assignment
        {
            public LinkingText Step;
            public ICoreFingerprint Occurrence;
            public bool IsAdditive;
        }

        private List<Assignment> assignments = new List<Assignment>();
        /// <summary>
        /// One scene per step name; setting a step again replaces its scene.
        /// </summary>
        private Dictionary<LinkingText, ProcessStepAdditionalSceneInfo> scenes = new Dictionary<LinkingText, ProcessStepAdditionalSceneInfo>();

        public ProcessPlanningCmdArgs(string commandName) : base(commandName)
        {
            // Starts with an empty table that has the right columns, so the plan is never null.
            UserDefinedProcessPlan = NewUserDefinedTable();
        }

        /// <summary>
        /// InvalidId means no workspace table is named; tableId is then not written.
        /// </summary>
        public DynamicAttributeId ProcessPlanTableId { get; set; } = DynamicAttributeId.InvalidId;

        /// <summary>
        /// Columns Step (each name once), Level and Description, all text.
        /// </summary>
        public DataTable UserDefinedProcessPlan { get; private set; }

        private static DataTable NewUserDefinedTable()
        {
            var table = new DataTable("ProcessPlan");
            // Unique makes a second row with the same step name throw on Rows.Add, including while
            // the XML is read.
            table.Columns.Add("Step", typeof(string)).Unique = true;
            table.Columns.Add("Level", typeof(string));
            table.Columns.Add("Description", typeof(string));
            return table;
        }

        /// <summary>
        /// The steps' assignments: step name, occurrence fingerprint, and whether it is added.
        /// </summary>
        public IEnumerable<Tuple<LinkingText, ICoreFingerprint, bool>> Assignments =>
            assignments.Select(a => Tuple.Create(a.Step, a.Occurrence, a.IsAdditive)).ToList();

        /// <summary>
        /// A snapshot list, so later changes to the scenes do not show in it.
        /// </summary>
        public IEnumerable<KeyValuePair<LinkingText, ProcessStepAdditionalSceneInfo>> AdditionalSceneInfo => scenes.ToList();

        public void SetAdditionalSceneInfo(LinkingText processStepName, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo)
        {
            // A null scene removes the step's stored scene; removing a step that has none does
            // nothing.
            if (additionalSceneInfo == null)
            {
                scenes.Remove(processStepName);
                return;
            }

            // The camera is copied so the stored scene keeps the settings as they are at this
            // moment.
            var camera = new CameraSettings();
            camera.CopySettingsFrom(additionalSceneInfo.CameraSettings);
            // Occurrences become their fingerprints, placements are deep-copied, and colours are
            // taken as they are.
            scenes[processStepName] = new ProcessStepAdditionalSceneInfo(camera,
                additionalSceneInfo.VisibleChildOccurrences.Select(o => o.Fingerprint).ToArray(),
                additionalSceneInfo.PlacementInfo.Select(p => new KeyValuePair<ICoreFingerprint, PlacementInfo>(p.Key.Fingerprint, p.Value.DeepCopy())).ToArray(),
                additionalSceneInfo.ColorInfo.Select(c => new KeyValuePair<ICoreFingerprint, Color4f>(c.Key.Fingerprint, c.Value)).ToArray());
        }

        /// <summary>
        /// A second assignment of the occurrence to the step replaces the first.
        /// </summary>
        public void AssignToProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, bool isAdditive)
        {
            // Remove runs first so the list never holds two entries for the same step and
            // occurrence; the new entry goes to the end with the new additive flag.
            Remove(processStepName, occurrence.Fingerprint);
            assignments.Add(new Assignment { Step = processStepName, Occurrence = occurrence.Fingerprint, IsAdditive = isAdditive });
        }

        /// <summary>
        /// Returns true only when an assignment of that occurrence to that step existed.
        /// </summary>
        public bool Unassign(LinkingText processStepName, ICadComponentOccurrence occurrence, ICadProduct product) => Remove(processStepName, occurrence.Fingerprint);

        private bool Remove(LinkingText step, ICoreFingerprint occurrence) =>
            assignments.RemoveAll(a => Equals(a.Step, step) && Equals(a.Occurrence, occurrence)) > 0;

        public override ICommandArgs Clone()
        {
            var clone = (ProcessPlanningCmdArgs)base.Clone();
            // Copy duplicates the structure, constraints and rows, so edits to either table stay
            // separate.
            clone.UserDefinedProcessPlan = UserDefinedProcessPlan.Copy();
            clone.assignments = assignments.Select(a => new Assignment { Step = a.Step, Occurrence = a.Occurrence, IsAdditive = a.IsAdditive }).ToList();
            // The dictionary is new, but the scene objects themselves are shared by the original
            // and the copy.
            clone.scenes = new Dictionary<LinkingText, ProcessStepAdditionalSceneInfo>(scenes);
            return clone;
        }

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string tableId = reader.GetAttribute("tableId");
            // A missing or empty attribute means no table.
            ProcessPlanTableId = string.IsNullOrEmpty(tableId) ? DynamicAttributeId.InvalidId : new DynamicAttributeId(tableId);
            // Everything is reset before any child element is read, so reading replaces the plan
            // instead of merging into it.
            UserDefinedProcessPlan = NewUserDefinedTable();
            assignments.Clear();
            scenes.Clear();
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            switch (reader.LocalName)
            {
                case "Step":
                    // Values fill Step, Level and Description in that order; a duplicate name
                    // breaks the Unique constraint and the read fails.
                    UserDefinedProcessPlan.Rows.Add(reader.GetAttribute("name"), reader.GetAttribute("level"), reader.GetAttribute("description"));
                    reader.Skip();
                    return true;
                case "Assignment":
                    // Any additive text other than exactly "true" reads as false.
                    assignments.Add(new Assignment
                    {
                        Step = new LinkingText(reader.GetAttribute("step")),
                        Occurrence = fingerprintCatalog.GetFingerprint(reader.GetAttribute("occurrence")),
                        IsAdditive = reader.GetAttribute("additive") == "true"
                    });
                    reader.Skip();
                    return true;
                case "Scene":
                    // ReadScene moves the reader past the Scene element itself.
                    ReadScene(reader, fingerprintCatalog);
                    return true;
                default:
                    // Unknown elements return false so the caller can handle them.
                    return false;
            }
        }

        private void ReadScene(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            var step = new LinkingText(reader.GetAttribute("step"));
            // These defaults stand when a child is missing: a default camera and empty lists.
            ICameraSettings camera = new CameraSettings();
            var visible = new List<ICoreFingerprint>();
            var placements = new List<KeyValuePair<ICoreFingerprint, PlacementInfo>>();
            var colors = new List<KeyValuePair<ICoreFingerprint, Color4f>>();
            // For an empty Scene element only the final Read runs, and it moves past the element.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                // Loops over the child elements until the end tag; MoveToContent skips the
                // whitespace between them.
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    // Reads the fp attribute of whichever child the reader is on, so it must run
                    // before that child is consumed.
                    ICoreFingerprint Fingerprint() => fingerprintCatalog.GetFingerprint(reader.GetAttribute("fp"));
                    switch (reader.LocalName)
                    {
                        case "Camera": camera = SceneXml.ReadCamera(reader); break;
                        case "Visible": visible.Add(Fingerprint()); reader.Skip(); break;
                        // Arguments are evaluated left to right, so Fingerprint() reads fp before
                        // ReadPlacement moves the reader off the element; the Color case relies on
                        // the same order.
                        case "Placement": placements.Add(new KeyValuePair<ICoreFingerprint, PlacementInfo>(Fingerprint(), SceneXml.ReadPlacement(reader))); break;
                        case "Color": colors.Add(new KeyValuePair<ICoreFingerprint, Color4f>(Fingerprint(), SceneXml.ReadColor(reader))); break;
                        // Unknown children are skipped whole, so later siblings are still read.
                        default: reader.Skip(); break;
                    }
                }
            }

            // Consumes the Scene end tag, or the empty element, leaving the reader after it.
            reader.Read();
            // A second Scene for the same step overwrites the first.
            scenes[step] = new ProcessStepAdditionalSceneInfo(camera, visible.ToArray(), placements.ToArray(), colors.ToArray());
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (ProcessPlanTableId != DynamicAttributeId.InvalidId)
                writer.WriteAttributeString("tableId", ProcessPlanTableId.ToCompressedString());
            foreach (DataRow row in UserDefinedProcessPlan.Rows)
            {
                writer.WriteStartElement("Step");
                // Convert.ToString turns DBNull into an empty string, so an empty cell comes back
                // as an empty attribute.
                writer.WriteAttributeString("name", Convert.ToString(row["Step"]));
                writer.WriteAttributeString("level", Convert.ToString(row["Level"]));
                writer.WriteAttributeString("description", Convert.ToString(row["Description"]));
                writer.WriteEndElement();
            }

            foreach (var assignment in assignments)
            {
                writer.WriteStartElement("Assignment");
                writer.WriteAttributeString("step", assignment.Step.ToString());
                // The catalog returns the text that the reader resolves with GetFingerprint.
                writer.WriteAttributeString("occurrence", fingerprintCatalog.AddToOrUpdateCatalog(assignment.Occurrence));
                writer.WriteAttributeString("additive", XmlConvert.ToString(assignment.IsAdditive));
                writer.WriteEndElement();
            }

            // Each scene's children are written in the order Camera, Visible, Placement, Color;
            // ReadScene accepts them in any order.
            foreach (var scene in scenes)
            {
                writer.WriteStartElement("Scene");
                writer.WriteAttributeString("step", scene.Key.ToString());
                SceneXml.WriteCamera(writer, scene.Value.CameraSettings);
                foreach (var fingerprint in scene.Value.VisibleChildOccurrences)
                {
                    writer.WriteStartElement("Visible");
                    writer.WriteAttributeString("fp", fingerprintCatalog.AddToOrUpdateCatalog(fingerprint));
                    writer.WriteEndElement();
                }

                foreach (var placement in scene.Value.PlacementInfo)
                    SceneXml.WritePlacement(writer, fingerprintCatalog.AddToOrUpdateCatalog(placement.Key), placement.Value);
                foreach (var color in scene.Value.ColorInfo)
                    SceneXml.WriteColor(writer, fingerprintCatalog.AddToOrUpdateCatalog(color.Key), color.Value);
                writer.WriteEndElement();
            }
        }
    }
}
