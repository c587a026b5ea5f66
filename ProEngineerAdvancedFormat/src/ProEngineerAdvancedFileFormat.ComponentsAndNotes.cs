/*
 * Reads a PMI XML export and maps its product tree, notes, tables, surface finishes, datum tags
 * and annotation associations onto the CAD document's components, instances and GD&T annotations.
 * ProcessFeatureDag walks the product tree recursively, builds a feature-id path for each feature,
 * and records matching instances under that path in PtcFeatureIdPath2ToInstancesMap. It then
 * renames every recorded component once the whole walk is done. The annotation passes build
 * annotations from their XML nodes and attach text, attributes and associations to them.
 * GetAssociations resolves each Association element to entity ids, using lookups that depend on
 * the components registered during the tree walk. PreProcessSetDatumTags widens component bounding
 * boxes in ComponentId2GeometryBboxDictionary for datum tags that sit on datum planes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Formats;
using System.Text;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Framework.TranslationLogging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    public partial class ProEngineerAdvancedFileFormat : CadFileFormat {

        /// <summary>
        /// Handles every SurfaceFinish node found at any depth under a Component element. For each
        /// annotation that BuildGdtAnnotation yields, it runs the association, variable-text,
        /// parameter and layout-control-point extractors in that order.
        /// </summary>
        void ProcessSurfaceFinishes( XPathDocument xPathDocument ) {
            var surfaceFinishes = xPathDocument.CreateNavigator().Select("/PMI/Component//SurfaceFinishes/SurfaceFinish");
            foreach (XPathNavigator surfaceFinish in surfaceFinishes) {
                string name = ReadString(surfaceFinish, "name");
                int byPtcId = ReadInt(surfaceFinish, "id");
                string ownerName = ReadString(surfaceFinish, "ownerName");
                string ownerType = ReadString(surfaceFinish, "ownerType");
                int ownerId = ReadInt(surfaceFinish, "ownerId");
                string aeName = ReadString(surfaceFinish, "aeName");
                string aeTypeStr = ReadString(surfaceFinish, "type");
                ProGdtType aeType = GetProGdtTypeFromString(aeTypeStr);
                List<ICadGdtAnnotation> gdtAnnotations = this.BuildGdtAnnotation(surfaceFinish);
                foreach (ICadGdtAnnotation gdtAnnotation in gdtAnnotations) {
                    ExtractGdtAssociations(surfaceFinish, gdtAnnotation);
                    ExtractVariableTexts(surfaceFinish, gdtAnnotation);
                    ExtractAnnotationElemParameters(surfaceFinish, gdtAnnotation);
                    ExtractSurfaceFinishLayoutControlPoints(surfaceFinish, gdtAnnotation);
                }
            }
        }

        /// <summary>
        /// Returns the instances in product.Instances that both reference one of the components
        /// found by mangled step name and type and have a transform equal to matrix, as decided by
        /// the transform's Equals. The cost is one scan of all instances per found component.
        /// </summary>
        List<ICadInstance> FindInstancesByMangledStepNameAndMatrix(ICadProduct product, String componentName,
                    String type, Matrix4x4 matrix) {
            List<ICadInstance> instances = new List<ICadInstance>();
            var foundComponents = FindComponentsByMangledStepName(product, componentName, type);
            foreach (ICadDagComponent component in foundComponents)
            {
                foreach (ICadInstance instance in product.Instances)
                {
                    if (instance.ReferencedEntity.Id == component.Id)
                    {
                        if (instance.Transform.Equals(matrix))
                            instances.Add(instance);
                    }
                }
            }
            return instances;
        }

        /// <summary>
        /// Gives every assembly matched by the owner triple a new part and an instance named after
        /// the BulkItem node, then records the instance in BulkItems and under featurePath. Matched
        /// components that are not assemblies get nothing.
        /// </summary>
        void ProcessBulkItem( XPathNavigator pc, string ownerName, string ownerType, int ownerId, string featurePath )
        {
            var foundComponents = FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId);
            foreach (ICadDagComponent component in foundComponents)
            {
                if (component is ICadAssembly assembly)
                {
                    string name = ReadString(pc, "name");
                    // The new part gets the bulk item's name as both Name and published name, is
                    // tagged with importActionId, and is quarantined before it is wrapped in an
                    // instance.
                    ICadPart comp = cadDocument.GetProduct().CreateCadPart();
                    comp.Name = name;
                    comp.ResetPublishedName(String.Copy(name));
                    comp.ActionId = importActionId;
                    comp.QuarantineDudPart();
                    ICadInstance instance = cadDocument.GetProduct().CreateCadInstance();
                    instance.ReferencedEntity = comp;
                    instance.Name = name;
                    instance.ResetPublishedName(String.Copy(name));
                    instance.ActionId = importActionId;
                    assembly.AddInstance(instance);
                    // Membership in BulkItems later makes parameter values land on the referenced
                    // part as well as on the instance.
                    BulkItems.Add(instance);

                    // Stores the instance under the path of the feature that owns the bulk item,
                    // so name and parameter passes on that feature reach it.
                    PtcFeatureIdPath2ToInstancesMap.Add(featurePath, instance);
                }
            }
        }

        /// <summary>
        /// Maps the XML type string to ComponentType; only "ASSEMBLY" and "PART" are accepted, and
        /// any other string, including an empty one, throws.
        /// </summary>
        ComponentType GetComponentType( string type ) {
            if (type == "ASSEMBLY") {
                return ComponentType.Assembly;
            } else if (type == "PART") {
                return ComponentType.Part;
            }

            throw new Exception("GetComponentType bad type: " + type);
        }

        /// <summary>
        /// Processes one ProductComponent and recurses into its child features. ptcFeatureId is the
        /// feature id recorded with any newly registered component, and featurePath is the
        /// space-separated chain of ancestor feature ids. The root call passes an empty path, so
        /// feature 12 gets "12 " and a feature 7 nested inside it gets "12 7 ".
        /// </summary>
        void ProcessProductComponent( XPathNavigator pc, string featurePath, int ptcFeatureId ) {
            string ownerName = ReadString(pc, "ownerName");
            string type = ReadString(pc, "type");
            int ownerId = ReadInt(pc, "ownerId");
            // The transform string is converted once, so every instance match below compares
            // against the same matrix.
            Matrix4x4 matrix = GetMatrixFromProETransform( ReadString(pc, "matrix") );

            ICadProduct product = cadDocument.GetProduct();
            // Registers each component found by mangled step name under ownerName, skipping it
            // when an entry with the same component type and id is already listed. This lets
            // repeated occurrences of one component in the tree add a single entry.
            var foundComponents = FindComponentsByMangledStepName(product, ownerName, type);
            foreach (ICadDagComponent component in foundComponents)
            {
                bool foundId = false;
                foreach (PtcComponentInfo comp in OwnerNameToComponentsMap[ownerName])
                {
                    // GetComponentType is evaluated here for each listed entry, so an unknown type
                    // string throws only when there is an entry to compare against.
                    if ( comp.componentType == GetComponentType(type) && comp.component.Id == component.Id )
                    {
                        foundId = true;
                    }
                }
                if (!foundId)
                {
                    // The map keeps several PtcComponentInfo values per owner name, and
                    // ChangeAllStepNamesToProToolkitNames later walks all of them.
                    OwnerNameToComponentsMap.Add( ownerName, new PtcComponentInfo(ptcFeatureId, component, component.Name) );
                }
            }

            var instances = FindInstancesByMangledStepNameAndMatrix(product, ownerName, type, matrix);
            foreach (ICadInstance instance in instances)
            {
                // Every matching instance is added under the same featurePath key, so one path can
                // map to several instances.
                PtcFeatureIdPath2ToInstancesMap.Add(featurePath, instance);
            }

            var featureNavigators = pc.Select("Feature");
            foreach (XPathNavigator featureNav in featureNavigators)
            {
                int id = ReadInt(featureNav, "id");
                var featName = ReadString(featureNav, "name");
                // The trailing space separates ids, so path "1 2 " and path "12 " stay distinct
                // keys.
                string currentFeaturePath = featurePath + id.ToString() + " ";

                XPathNodeIterator productComponents = featureNav.Select("ProductComponent");
                foreach ( XPathNavigator subPc in productComponents ) {
                    // Depth-first recursion: a child component's instances are registered under
                    // the child path before this feature's bulk items and renaming are handled.
                    ProcessProductComponent( subPc, currentFeaturePath, id );
                }

                XPathNodeIterator bulkItems = featureNav.Select("BulkItem");
                foreach (XPathNavigator subPc in bulkItems)
                {
                    // Bulk items attach to the component that owns this feature, so the parent's
                    // owner triple is passed on rather than values read from the bulk item node.
                    ProcessBulkItem(subPc, ownerName, type, ownerId, currentFeaturePath); // The owner here is the one above.
                }

                // Change names if Creo passed any publishedNames
                if (!String.IsNullOrEmpty(featName))
                {
                    // Runs after the recursion and the bulk items, so the feature name also
                    // overrides the published names of the bulk-item instances just created under
                    // this path.
                    var featureInstances = GetInstancesFromFeaturePath(currentFeaturePath);
                    foreach (ICadInstance instance in featureInstances)
                    {
                        instance.ResetPublishedName(String.Copy(featName));
                    }
                }

            } //end foreach

            // Parameters are done in a 2nd pass, they might reference other component feature names.
            foreach (XPathNavigator featureNav in pc.Select("Feature"))
            {
                // The path is rebuilt in the same way as in the first loop, so both passes address
                // the same map keys.
                int id = ReadInt(featureNav, "id");
                string currentHeadFeatures = featurePath + id.ToString() + " ";

                XPathNodeIterator parameters = featureNav.Select("FeatureParameters/Parameter");
                foreach (XPathNavigator subPc in parameters)
                {
                    string name;
                    object value;
                    // GetParamNameAndValue resolves the parameter in the context of the owning
                    // component; a null value skips the parameter entirely.
                    name = GetParamNameAndValue(subPc, ownerName, type, ownerId, out value);

                    if (value != null)
                    {
                        var featureInstances = GetInstancesFromFeaturePath(currentHeadFeatures);
                        foreach (ICadInstance instance in featureInstances)
                        {
                            // Attribute values are stored only when the import preferences select
                            // the import scope; otherwise the parameters are read and dropped.
                            if (this.importPreferences.AttributeImportScope == EScope.Import)
                            {
                                instance.AddImportedAttributeValue(name, value);
                                if (BulkItems.Contains(instance))
                                {
                                    // For bulk items the value is copied onto the part created in
                                    // ProcessBulkItem, because that part exists only to carry this
                                    // data.
                                    instance.ReferencedEntity.AddImportedAttributeValue(name, value);
                                }
                            }
                        }
                    }

                } //end foreach

            } //end foreach

        }

        /// <summary>
        /// Returns a new list holding the instances stored under the exact path string, including
        /// its trailing space, so callers can iterate it while the map changes.
        /// </summary>
        protected List<ICadInstance> GetInstancesFromFeaturePath(string localPath)
        {
            return this.PtcFeatureIdPath2ToInstancesMap[localPath].ToList();
        }

        /// <summary>
        /// Entry point of the tree walk: each top-level ProductComponent starts with an empty
        /// feature path and its own id.
        /// </summary>
        void ProcessFeatureDag( XPathDocument xPathDocument ) {
            var productComponents = xPathDocument.CreateNavigator().Select("/PMI/Product/ProductComponent");
            foreach (XPathNavigator pc in productComponents) {
                int id = ReadInt(pc, "id");
                ProcessProductComponent(pc, "", id);
            }

            // Renaming runs only after the whole tree has been walked, so every lookup made during
            // the walk sees the component names as they were before renaming.
            ChangeAllStepNamesToProToolkitNames();
        }

        void ReadInstallationSetup( XPathDocument xPathDocument )
        {
            // The version code is an optional attribute on the PMI root; when it is absent the
            // field keeps its current value.
            XPathNavigator n = xPathDocument.CreateNavigator().SelectSingleNode("/PMI/@creoInstallVersionCode");
            if (n == null) return;
            // Int32.Parse throws if the attribute text is not an integer.
            creoInstallVersionCode = Int32.Parse(n.Value);
        }

        /// <summary>
        /// For every registered component, the owner name becomes the published name and the
        /// legacy-style name becomes both the component name and the name of each of its occurrence
        /// instances.
        /// </summary>
        void ChangeAllStepNamesToProToolkitNames() {
            foreach (var kvp in OwnerNameToComponentsMap) {
                string ptcName = kvp.Key;
                foreach (PtcComponentInfo info in kvp.Value) {
                    info.component.PublishedName = ptcName;
                    string originalStepName = info.component.Name;
                    string newName = ConcoctLegacyJtName(info.component, ptcName, originalStepName);
                    info.component.Name = newName;
                    foreach (var occurrence in info.component.Occurrences) {
                        occurrence.Instance.Name = newName;
                    }
                }
            }
        }

        /// <summary>
        /// Example: stepName "BRACKET_3" with owner "bracket" is lower-cased to "bracket_3". A
        /// top-level part gains ".prt", giving "bracket_3.prt". Because that string starts with
        /// "bracket_", its last underscore becomes a dot, giving "bracket.3.prt". A nested
        /// component ends as "bracket.3".
        /// </summary>
        private string ConcoctLegacyJtName(ICadDagComponent component, String toolkitOwnerName, String stepName) {
            // The legacy prototype names had .prt file endings.  Part names
            // were ownerName.prt and leaf component names were ownerName_123.  Mimic.
            String name = stepName.ToLower();
            if (IsTopLevel(component) && component is ICadPart) {
                name += ".prt";
            }
            // Only the last underscore is replaced, so "bracket_a_3" becomes "bracket_a.3". Names
            // that do not start with the owner name and an underscore keep all their underscores.
            if (name.StartsWith(toolkitOwnerName.ToLower() + "_")) {
                int index = name.LastIndexOf("_");
                if (index >= 0) {
                    StringBuilder buffer = new StringBuilder(name);
                    buffer[index] = '.';
                    name = buffer.ToString();
                }
            }
            return name;
        }

        /// <summary>
        /// Replaces each three-character code, made of \x01, one ASCII character and \x02, with a
        /// single symbol, emitting some symbols from code points. Text without \x01 comes back
        /// unchanged.
        /// </summary>
        private string TranslateCreoNoteTextToUnicode(string noteText) {
            StringBuilder sb = new StringBuilder(noteText);
            sb.Replace("\x01 \x02", char.ConvertFromUtf32(0xE400));
            sb.Replace("\x01!\x02", "―");
            sb.Replace("\x01\"\x02", "⌰");
            sb.Replace("\x01#\x02", "±");
            sb.Replace("\x01$\x02", "°");
            sb.Replace("\x01%\x02", "Ⓛ");
            sb.Replace("\x01^\x02", "Ω");
            sb.Replace("\x01`\x02", char.ConvertFromUtf32(0x03C9));
            sb.Replace("\u0001a\x02", "∠");
            sb.Replace("\u0001b\x02", "↔");
            sb.Replace("\u0001c\x02", char.ConvertFromUtf32(0x23E5));
            sb.Replace("\u0001d\x02", "⌓");
            sb.Replace("\u0001e\x02", "○");
            sb.Replace("\u0001f\x02", "∥");
            sb.Replace("\x01g\x02", "⌭");
            sb.Replace("\x01h\x02", "↗");
            sb.Replace("\x01i\x02", "⌯");
            sb.Replace("\x01j\x02", "⌖");
            sb.Replace("\x01k\x02", "⌒");
            sb.Replace("\x01l\x02", "⟂");
            sb.Replace("\x01m\x02", "Ⓜ");
            sb.Replace("\x01n\x02", "⌀");
            sb.Replace("\x01o\x02", "□");
            sb.Replace("\x01p\x02", "Ⓟ");
            sb.Replace("\x01q\x02", "℄");
            sb.Replace("\x01r\x02", "◎");
            sb.Replace("\x01s\x02", "Ⓢ");
            sb.Replace("\x01t\x02", "Ⓣ");
            sb.Replace("\x01u\x02", "Ⓕ");
            sb.Replace("\x01v\x02", char.ConvertFromUtf32(0x2334));
            sb.Replace("\x01w\x02", char.ConvertFromUtf32(0x2335));
            sb.Replace("\x01x\x02", char.ConvertFromUtf32(0x21A7));
            sb.Replace("\x01y\x02", char.ConvertFromUtf32(0x2332));
            sb.Replace("\x01z\x02", char.ConvertFromUtf32(0x2333));
            return sb.ToString();
        }

        private List<ICadGdtAnnotation> ProcessNote(XPathNavigator theNote) {
            List<ICadGdtAnnotation> gdtAnnots = this.BuildGdtAnnotation( theNote );
            // Both the symbolic and the plain note text go through the same symbol translation
            // before they are stored as attributes.
            String symbolicNoteText = TranslateCreoNoteTextToUnicode(ReadString(theNote, "symbolicNoteText"));
            string noteText = TranslateCreoNoteTextToUnicode( ReadString(theNote, "noteText"));
            // More than one annotation is logged as a warning, but every annotation in the list
            // still gets the attributes and extractions below.
            if (gdtAnnots.Count > 1)
            {
                String msg = "BuildGdtAnnotation returned {} annotations (should be 1)";
                logger.LogWarning(msg, gdtAnnots.Count );
            }
            foreach (ICadGdtAnnotation gdtAnnot in gdtAnnots) {
                gdtAnnot.AddImportedAttributeValue("noteText", noteText);
                gdtAnnot.AddImportedAttributeValue("symbolicNoteText", symbolicNoteText);
                this.ExtractGdtAssociations(theNote, gdtAnnot);
                this.ExtractAnnotationElemParameters(theNote, gdtAnnot);
                this.ExtractQipEnvelopesAsAttributes(theNote, gdtAnnot);
            }
            // Callers in ProcessTables use element [0] of this list, so they rely on at least one
            // annotation being built per note.
            return gdtAnnots;
        }

        void ProcessNotes(XPathDocument xPathDocument) {
            // Matches only Note elements whose parent is a Notes element, so notes inside table
            // cells (tr/td/Note) are not picked up here and are handled by ProcessTables.
            foreach (XPathNavigator notes in xPathDocument.CreateNavigator().Select("/PMI/Component//Notes/Note")) {
                ProcessNote(notes);
            }
        }

        bool DoesAnnotationHaveTriangles(ICadGdtAnnotation annotation)
        {
            // True when any primitive group's type is listed in TriPrimitiveTypes; ProcessTables
            // uses this to decide whether cell notes draw on top.
            return annotation.VisualRepresentation.PrimitiveGroups.Any(group => TriPrimitiveTypes.Contains(group.GroupPrimitiveType));
        }

        void ProcessTables(XPathDocument xPathDocument) {
            var xPathNavigator = xPathDocument.CreateNavigator();
            logger.LogInformation("Reading tables...");
            foreach (XPathNavigator component in xPathNavigator.Select("/PMI/Component"))
            {
                foreach (XPathNavigator table in component.Select("Tables/Table"))
                {
                    // Only the first annotation built for the table node is used.
                    var tableGdtAnnot = this.BuildGdtAnnotation(table)[0];
                    int tableId = ReadInt(table, "id");
                    if (tableGdtAnnot.PublishedName == "")
                    {
                        // A table with an empty published name is named after its id, e.g. id 5
                        // gives "TABLE5", and cell names reuse the same id.
                        tableGdtAnnot.PublishedName = String.Format("TABLE{0}", tableId);
                    }
                    // Cell notes inherit this flag, so cells are drawn on top whenever the table's
                    // own graphics contain triangle primitives.
                    bool showOnTop = DoesAnnotationHaveTriangles(tableGdtAnnot);
                    int rows = ReadInt(table, "rows");
                    int columns = ReadInt(table, "columns");
                    var cellIds = new List<String>();
                    tableGdtAnnot.AddImportedAttributeValue("ROW_COUNT", rows);
                    tableGdtAnnot.AddImportedAttributeValue("COLUMN_COUNT", columns);

                    // Walk the table output as parse it.
                    const int expectedCharsPerCell = 10;  // WAG
                    // The estimate only sizes the initial buffer; the builder grows if the cells
                    // are longer.
                    StringBuilder csvSb = new StringBuilder(rows * columns * expectedCharsPerCell);
                    var firstTr = true;
                    foreach (XPathNavigator tr in table.Select("tr"))
                    {
                        // Rows are separated by newlines and cells by ", ", with no separator
                        // before the first item of either.
                        if (!firstTr)
                            csvSb.Append("\n");
                        firstTr = false;

                        int row = ReadInt(tr, "row");

                        bool firstTd = true;
                        foreach (XPathNavigator td in tr.Select("td"))
                        {
                            if (!firstTd)
                                csvSb.Append(", ");
                            firstTd = false;

                            int tdRow = ReadInt(td, "row");
                            int tdColumn = ReadInt(td, "column");
                            csvSb.Append("\"");
                            // Each cell is quoted and inner quotes are doubled, so the text say
                            // "x" is written as "say ""x""".
                            csvSb.Append(ReadString(td, "cellText").Replace("\"", "\"\""));
                            csvSb.Append("\"");

                            // Update the cell's gdt annotation with table information, so the data is available for export.
                            foreach (XPathNavigator note in td.Select("Note"))
                            {
                                var noteGdtAnnot = ProcessNote(note)[0];
                                // Records the link from the table annotation id to each of its
                                // cell notes' ids.
                                Table2NoteIds.Add(tableGdtAnnot.Id, noteGdtAnnot.Id);
                                // Example: table 5, row 2, column 3 gives the name
                                // "TABLE5_CELL_2_3", which becomes the note's name, its published
                                // name and an entry in TABLE_CELLS.
                                string cellAnnotName = String.Format("TABLE{0}_CELL_{1}_{2}", tableId, tdRow, tdColumn);
                                noteGdtAnnot.PublishedName = noteGdtAnnot.Name = cellAnnotName;
                                cellIds.Add(cellAnnotName);
                                noteGdtAnnot.VisualRepresentation.ShowOnTop = showOnTop;
                                noteGdtAnnot.AddImportedAttributeValue("OWNING_TABLE_ID", tableGdtAnnot.Id);
                                // Uses the published name after any "TABLE{id}" default has been
                                // applied above.
                                noteGdtAnnot.AddImportedAttributeValue("OWNING_TABLE_NAME", tableGdtAnnot.PublishedName);
                                noteGdtAnnot.AddImportedAttributeValue("TABLE_ROW", tdRow);
                                noteGdtAnnot.AddImportedAttributeValue("TABLE_COLUMN", tdColumn);
                            }
                        }
                    }
                    // The CSV and the cell list are stored only after all rows have been walked,
                    // so each is complete.
                    tableGdtAnnot.AddImportedAttributeValue("TABLE_CSV", csvSb.ToString());
                    tableGdtAnnot.AddImportedAttributeValue("TABLE_CELLS", String.Join(", ", cellIds));
                }
            }
        }

        private void ExtractQipEnvelopesAsAttributes(XPathNavigator annot, ICadGdtAnnotation annotation)
        {
            //    <Envelopes>
            //        <Envelope
            //          name="Envelope"
            //          p1="-0.11000000,-0.00300000,-0.00600000"
            //          p2="-0.11000000,-0.00300000,-0.00000000"
            //          p3="-0.11000000,0.19700000,-0.00600000"
            //          p4="-0.11000000,0.19700000,-0.00000000"/>
            List<Vector3d[]> envelopes = new List<Vector3d[]>();
            // names runs parallel to envelopes, so index i in one list belongs to index i in the
            // other.
            List<string> names = new List<string>();
            foreach (XPathNavigator envelope in annot.Select("Envelopes/Envelope"))
            {
                // Every envelope has exactly four corners taken from p1 to p4 in that order, each
                // parsed by QipPoint.
                Vector3d[] envelopePoints = new Vector3d[4];
                envelopePoints[0] = this.QipPoint(ReadString(envelope, "p1"));
                envelopePoints[1] = this.QipPoint(ReadString(envelope, "p2"));
                envelopePoints[2] = this.QipPoint(ReadString(envelope, "p3"));
                envelopePoints[3] = this.QipPoint(ReadString(envelope, "p4"));
                envelopes.Add(envelopePoints);
                String envName = ReadString(envelope, "name");
                names.Add(envName);
            }
            if (envelopes.Count > 0)
            {
                // NumberOfLines is set to the count from this node alone, even when envelopes are
                // appended to lists that already hold some.
                annotation.NumberOfLines = envelopes.Count;
                if (annotation.QipEnvelope == null)
                {
                    // The first call with envelopes adopts the new lists directly; later calls
                    // append to them, so the two lists stay the same length.
                    annotation.QipEnvelope = envelopes;
                    annotation.QipEnvelopeName = names;
                }
                else
                {
                    foreach (Vector3d[] env in envelopes)
                    {
                        annotation.QipEnvelope.Add(env);
                    }
                    foreach (string name in names)
                    {
                        annotation.QipEnvelopeName.Add(name);
                    }
                }
            }
        }

        void ProcessSetDatumTags( XPathDocument xPathDocument ) {
            // Selects SetDatumTag nodes at any depth under a Component element, the same node set
            // PreProcessSetDatumTags uses.
            var setDatumTags = xPathDocument.CreateNavigator().Select("/PMI/Component//SetDatumTags/" + "SetDatumTag");
            foreach (XPathNavigator annot in setDatumTags) {

                //GdtAnnotation extraction
                foreach (ICadGdtAnnotation gdtAnnot in BuildGdtAnnotation(annot)) {
                    // The reference attributes (id, owner name and owner type) tie the annotation
                    // to its datum before the general associations are extracted.
                    this.AddDatumAssociation( annot, "referenceId", "referenceOwnerName", "referenceOwnerType", gdtAnnot );
                    this.ExtractGdtAssociations( annot, gdtAnnot );
                    this.ExtractAnnotationElemParameters(annot, gdtAnnot);
                }
            }
        }

        // PTC is a bit crazy in that datums associated to datum planes are caped with a geometry that is not
        // a part of the PMI, however it is an implied part of the topology.
        // This chunk of vestigial xml is exported with a 1mm like underneath the datum flag.
        // We need to account for the missing chunk of geometry so PMI will fix to it during conversion.
        void PreProcessSetDatumTags(XPathDocument xPathDocument) {
            // Only tags that pass IsAssociatedToDatumPlane are used. Each owning component's
            // geometry box is grown by either the averaged foot point of the tag triangle or, when
            // no foot point is found, the whole annotation box, and the result is stored by
            // component id.
            var setDatumTags = xPathDocument.CreateNavigator().Select("/PMI/Component//SetDatumTags/" + "SetDatumTag");
            foreach (XPathNavigator annot in setDatumTags)
            {
                if (IsAssociatedToDatumPlane(annot))
                {
                    var ownerName = ReadString(annot, "ownerName");
                    var ownerType = ReadString(annot, "ownerType");
                    var ownerId   = ReadInt   (annot, "ownerId"  );
                    foreach (ICadGdtAnnotation gdtAnnot in BuildGdtAnnotation(annot))
                    {
                        foreach (var component in FindAllComponentsByOwnerNameAndTypeAndId(ownerName, ownerType, ownerId))
                        {
                            BBox updatedBbox = GetComponentGeometryBBox(component);
                            BBox bboxOnFootOfDatumTagTriangle = GetBboxOnFootOfDatumTagTriangle(gdtAnnot);
                            updatedBbox.Add(!bboxOnFootOfDatumTagTriangle.IsEmpty()
                                    ? bboxOnFootOfDatumTagTriangle
                                    : gdtAnnot.VisualRepresentation.GetBBox());
                            // The grown box replaces any existing entry for the component id, so
                            // one component with several qualifying tags has the box from the last
                            // tag processed.
                            ComponentId2GeometryBboxDictionary[component.Id] = updatedBbox;
                        }
                    }
                }
            }
        }

        // These two helper methods make the PreProcessSetDatumTags method easier to read.
        bool IsAssociatedToDatumPlane(XPathNavigator node)
        {
            // An explicit "false" on the node rules the tag out at once; a missing attribute does
            // not.
            if (ReadString(node, "referenceIsDatumPlane") == "false")
                return false;
            foreach (XPathNavigator assoc in node.Select("Associations/Association"))
            {
                var type = ReadString(assoc, "type");
                var isDatumPlane = ReadString(assoc, "isDatumPlane");
                // && binds tighter than ||, so the tag is ruled out by any DIMENSION association
                // or any SURFACE association that is not a datum plane.
                if (type == "SURFACE" && isDatumPlane == "false" ||
                    type == "DIMENSION")
                    return false;
            }

            // Also returned when the node has no associations at all.
            return true;
        }

        BBox GetBboxOnFootOfDatumTagTriangle(ICadGdtAnnotation annotation)
        {
            var bboxOnFootOfTriangle = new BBox();
            // Needs at least two primitive groups; otherwise the empty box makes the caller fall
            // back to the whole annotation box.
            if (annotation.VisualRepresentation.PrimitiveGroupCount < 2)
                return bboxOnFootOfTriangle;
            var lastPrimitiveGroup = annotation.VisualRepresentation.PrimitiveGroups.ToList()[annotation.VisualRepresentation.PrimitiveGroupCount - 1];
            if (lastPrimitiveGroup.VertexIndexData.ToList().Count < 1 ||
                lastPrimitiveGroup.VertexIndexData.ToList()[0].Count < 1)
                return bboxOnFootOfTriangle;
            // The first two vertices of the first primitive in the last group are the two points
            // that get excluded below.
            Coords3f p1 = annotation.VisualRepresentation.GetVertex(lastPrimitiveGroup.VertexIndexData.ToList()[0][0]).ToCoords3f();
            Coords3f p3 = annotation.VisualRepresentation.GetVertex(lastPrimitiveGroup.VertexIndexData.ToList()[0][1]).ToCoords3f();
            
            foreach (IList<int> prim in annotation.VisualRepresentation.PrimitiveGroups.ToList()[0].VertexIndexData)
            {
                foreach (int index in (List<int>)prim)
                {
                    Coords3f p = annotation.VisualRepresentation.GetVertex(index).ToCoords3f();
                    // Vertices of the first group lying within 0.0001 of either excluded point are
                    // skipped; the rest form the triangle foot.
                    if (!Vector3f.SameCoords(p, p1, 0.0001f) && !Vector3f.SameCoords(p, p3, 0.0001f))
                    {
                        bboxOnFootOfTriangle.Add(new Vector3d(p.x, p.y, p.z));
                    }
                }
            }

            if (!bboxOnFootOfTriangle.IsEmpty())
            {
                // Return a the triangle verticies averaged into a point.
                BBox averagePointbbox = new BBox(); 
                // Collapses the foot vertices to their box center, so the caller grows the
                // component box by a single point.
                averagePointbbox.Add(bboxOnFootOfTriangle.Center());
                return averagePointbbox;
            }
            return bboxOnFootOfTriangle;
        }

        /// <summary>
        /// Converts each Association child of the annotation node into entity ids according to its
        /// type. Unlisted types and associations whose owner triple matches no component add
        /// nothing.
        /// </summary>
        List<CoreEntityId> GetAssociations( XPathNavigator annot ) {
            List<CoreEntityId> assocs = new List<CoreEntityId>();

            foreach ( XPathNavigator assoc in annot.Select("Associations/Association") ) {
                string name = ReadString( assoc, "name" );
                string type = ReadString( assoc, "type" );
                string assocOwnerName = ReadString( assoc, "ownerName");
                string assocOwnerType = ReadString( assoc, "ownerType");
                int assocOwnerId = ReadInt(assoc, "ownerId");
                int surfaceId = ReadInt( assoc, "id" );
                string isDatumPlane = ReadString(assoc, "isDatumPlane");
                string compPath = ReadString(assoc, "compPath");

                if (type == "SURFACE" ||
                    type == "AXIS" ||
                    type == "FEATURE" ||
                    type == "COSMETIC" ||
                    type == "CURVE" ||
                    type == "LOG_SRF" ||
                    type == "SET_DATUM_TAG" ||
                    type == "DIMENSION") {

                    var assocComps =
                        FindAllComponentsByOwnerNameAndTypeAndId(
                            assocOwnerName, assocOwnerType, assocOwnerId);

                    // Each branch runs once per matched owner component. The FEATURE, COSMETIC,
                    // datum-plane SURFACE, AXIS and annotation branches don't use assocComp, so
                    // their lookup repeats for every matched component.
                    foreach ( ICadDagComponent assocComp in assocComps ) {
                        if (type == "FEATURE")
                        {
                            // Only cosmetic features are resolved; a FEATURE association of any
                            // other feature type contributes no ids.
                            string featureType = ReadString(assoc, "featureType");
                            if (featureType == "COSMETIC")
                            {
                                var comps = FindSupplementalGeometriesLoose(
                                    assocOwnerName, assocOwnerType, surfaceId);
                                assocs.AddRange(comps.Select(CoreEntityIdFactory.CreateCoreEntityId));
                            }
                        }
                        else if (type == "CURVE")
                        {
                            assocs.AddRange( FindAssociatedCurves( compPath, assocComp, surfaceId ) );
                        }
                        else if (type == "COSMETIC")
                        {
                            var comps = FindSupplementalGeometriesLoose(
                                assocOwnerName, assocOwnerType, surfaceId);
                            assocs.AddRange(comps.Select(CoreEntityIdFactory.CreateCoreEntityId));
                        }
                        else if (type == "SURFACE" && isDatumPlane == "true" || type == "AXIS") 
                        {
                            var comps = FindSupplementalGeometriesLoose(
                                assocOwnerName, assocOwnerType, surfaceId);
                            assocs.AddRange(comps.Select(CoreEntityIdFactory.CreateCoreEntityId));
                        }
                        else if (type == "SURFACE")
                        {
                            // Ordinary surfaces are found through compPath within the matched
                            // component, using the association id as the surface id.
                            assocs.AddRange(FindAssociatedSurfaces( compPath, assocComp, surfaceId ) );
                        }
                        else if (type == "LOG_SRF")
                        {
                            // meaning "Log Surface", not "Logarithmic Surface", which isn't supported we think
                            assocs.AddRange(FindAssociatedComponents( compPath ));
                        }
                        else if (type == "SET_DATUM_TAG" ||
                                 type == "DIMENSION" )
                        {
                            // DIMENSION associations look for dimension annotations and
                            // SET_DATUM_TAG associations look for datum feature symbols, matched
                            // by owner triple, id and name.
                            ProGdtType gdtAnnotType = type == "DIMENSION" ? ProGdtType.ProDimension : ProGdtType.ProDatumFeatureSymbol;

                            var gdtAnnotations = FindGdtAnnotation(assocOwnerName, assocOwnerType, assocOwnerId, surfaceId, name, gdtAnnotType);
                            assocs.AddRange(gdtAnnotations.Select(CoreEntityIdFactory.CreateCoreEntityId));
                        }
                    }
                }
            }

            return assocs;
        }
    } // end of class

} // end of namespace
