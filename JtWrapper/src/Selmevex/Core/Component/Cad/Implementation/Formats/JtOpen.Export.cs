/*
 * Writes a CAD document's product to a JT file through the native JT toolkit types. ExportJtFile
 * builds a JtExport, which walks the assembly tree depth first, creating one native node per
 * distinct assembly or part and one instance node per live instance. It then adds PMI entities for
 * every component's annotations, adds model views, and finally writes the tree from its root. The
 * walk fills shared state that the later passes read: gdtInfo maps component ids to nodes and
 * annotations to PMI ids, instanceMap maps instance ids to instance nodes, and faceIdsByPart maps
 * mesh face ids to the ids written. Native memory is released by Delete, which the caller runs in
 * a finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    public static unsafe partial class JtOpen {
        /// <summary>
        /// Writes the document's product to the JT file, in metres: a node of a unique name for
        /// each assembly and part, instance nodes with their transforms, attributes and colours,
        /// the parts' meshes and b-reps, an annotation's lines and associations as a PMI entity,
        /// and each view of a component as a PMI model view. Unless the export type is
        /// monolithic, each part's shape goes into a file of its own beside it. The proxy document
        /// is the caller's document, the same one when writing in this process.
        /// </summary>
        public static IOutputArgs ExportJtFile(ICadDocument inCadDocument, ICadDocument proxyDocument, JtExportOptions exportOptions, string fileName, ProgressTracker progressTracker) {
            using (StartLogger())
            using (new LogScope(logger, "ExportJtFile")) {
                ICadProduct product = inCadDocument.GetProduct();
                if (product.RootAssembly == null) {
                    return CoreOutputArgs.Fail("The document holds no product to write to '" + fileName + "'.");
                }
                // The occurrence tree is refreshed first, since instance colours and the model
                // views are read from occurrences.
                product.RefreshOccurrenceTree();
                var export = new JtExport(inCadDocument, exportOptions, progressTracker);
                // Only file errors become a failed result. Any other exception propagates, after
                // the finally has freed the native memory.
                try {
                    export.Write(fileName);
                    return CoreOutputArgs.Succeed();
                } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) {
                    logger.LogException(e);
                    return CoreOutputArgs.Fail("Could not write the JT file '" + fileName + "': " + e.Message);
                } finally {
                    export.Delete();
                }
            }
        }

        private sealed class JtExport {
            private readonly ICadDocument cadDoc;
            private readonly JtExportOptions options;
            private readonly ProgressTracker progressTracker;
            /// <summary>
            /// Shared by every GetUniqueNodeName call of this export, so node names are made unique
            /// across the whole file.
            /// </summary>
            private readonly Dictionary<string, int> nameCounts = new Dictionary<string, int>();
            private readonly GdtInfo gdtInfo = new GdtInfo();
            /// <summary>
            /// A native map from instance id to the instance node made for it, read by the
            /// model-view pass and freed in Delete.
            /// </summary>
            private readonly std.Block16Bytes10* instanceMap = std.Block16Bytes10.Create();
            /// <summary>
            /// Every component whose node was made, in the order made: each component comes before
            /// the components its instances reference, with the root assembly first.
            /// </summary>
            private readonly List<ICadDagComponent> components = new List<ICadDagComponent>();
            /// <summary>
            /// For each part id, the map from mesh face id to the face id written. WriteShape fills
            /// it, and WriteGdt reads it for face associations.
            /// </summary>
            private readonly Dictionary<int, Dictionary<int, int>> faceIdsByPart = new Dictionary<int, Dictionary<int, int>>();
            /// <summary>
            /// The first node made, which is the root assembly's; it stays null until Node runs.
            /// </summary>
            private JtkHierarchy* root;

            public JtExport(ICadDocument cadDoc, JtExportOptions options, ProgressTracker progressTracker) {
                this.cadDoc = cadDoc;
                this.options = options;
                this.progressTracker = progressTracker;
            }

            public void Write(string fileName) {
                ICadProduct product = cadDoc.GetProduct();
                // Progress counts parts, and FinishedItem is called once per distinct part node,
                // so a part instanced several times counts once.
                progressTracker?.Init(product.PartCount);
                // Builds the whole node tree first, because the PMI and view passes need every
                // node and face id map to exist.
                Node(product.RootAssembly);
                foreach (var component in components) {
                    WriteGdt(component);
                }
                var subTrees = new Dictionary<int, ICadOccurrence[]>();
                foreach (var component in components) {
                    foreach (var view in component.ViewsNotDeleted) {
                        JtGlobalFunctions.CreatePmiModelView((JtkUnitHierarchy*)gdtInfo.GetJtNode(component.Id), cadDoc, view, gdtInfo, instanceMap, subTrees);
                    }
                }
                // The flag asks for each part's shape in a file of its own unless the export is
                // monolithic.
                root->Write(fileName, options.ExportType != EJtExportType.Monolithic);
            }

            public void Delete() {
                // instanceMap always exists. root is null if Write stopped before making any node,
                // hence the check.
                instanceMap->Delete();
                if (root != null) {
                    root->Delete();
                }
            }

            /// <summary>
            /// The node of an assembly or part, made with its instance nodes the first time.
            /// </summary>
            private JtkHierarchy* Node(ICadDagComponent component) {
                // Nodes are keyed by component id, so a component referenced by several instances
                // gets one node and is written once.
                JtkHierarchy* node = gdtInfo.GetJtNode(component.Id);
                if (node != null) {
                    return node;
                }
                var part = component as ICadPart;
                // root is passed to Create. It is null for the very first node, which then becomes
                // root.
                node = JtkHierarchy.Create(part != null ? JtkEntity.TypeID.JtkPART : JtkEntity.TypeID.JtkASSEMBLY, JtGlobalFunctions.GetUniqueNodeName(nameCounts, component, options), root);
                if (root == null) {
                    root = node;
                }
                gdtInfo.AddJtNode(component.Id, node);
                components.Add(component);
                ((JtkUnitHierarchy*)node)->SetUnits(JtkUnits.JtkMETERS);
                AddAttributes(node, component);
                if (part != null) {
                    if (!options.ConcealColors && part.DefaultColor != null) {
                        node->SetColor(ToRgba(part.DefaultColor));
                    }
                    // A part has no instance nodes, so its branch ends here.
                    WriteShape((JtkPart*)node, part);
                    progressTracker?.FinishedItem();
                    return node;
                }
                // Deleted instances and instances without a referenced component are skipped.
                foreach (var instance in ((ICadAssembly)component).Instances.Where(instance => !instance.IsDeleted && instance.ReferencedEntity != null)) {
                    // The referenced node is made, recursively with its own instance nodes, before
                    // the instance node that points at it.
                    JtkHierarchy* original = Node(instance.ReferencedEntity);
                    // With ConcealNames the instance node gets an empty name; otherwise it gets
                    // the published name, falling back to the name.
                    JtkHierarchy* child = JtkHierarchy.Create(JtkEntity.TypeID.JtkINSTANCE, options.ConcealNames ? "" : instance.PublishedName ?? instance.Name, root);
                    child->SetOriginal(original);
                    // An identity transform is left out of the file.
                    if (!instance.Transform.IsIdentity()) {
                        child->SetTransform(instance.Transform.ToDoubles());
                    }
                    AddAttributes(child, instance);
                    // The instance node takes the first override colour set on any part occurrence
                    // of the instance, if there is one.
                    var color = instance.InstanceOccurrences.OfType<ICadPartOccurrence>().Select(occurrence => occurrence.OverrideColor).FirstOrDefault(overrideColor => overrideColor != null);
                    if (!options.ConcealColors && color != null) {
                        child->SetColor(ToRgba(color));
                    }
                    node->AddChild(child);
                    // Recorded so that model views can find the instance node of an instance id.
                    instanceMap->Set(instance.Id, child);
                }
                return node;
            }

            private static void AddAttributes(JtkHierarchy* node, ICadEntity entity) {
                foreach (var attributeId in entity.GetImportedAttributeIds()) {
                    object value = entity.GetImportedAttributeValue(attributeId);
                    if (value != null) {
                        // int, double, float and bool values keep their type; anything else is
                        // written as invariant-culture text, so a long 12 becomes the string "12".
                        node->AddAttribute(attributeId.Name, value is int || value is double || value is float || value is bool ? value : Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                }
            }

            /// <summary>
            /// The part's b-rep, and its mesh as faces of triangles. The faces take the mesh's face
            /// ids when the options ask for them, else their number from 1.
            /// </summary>
            private void WriteShape(JtkPart* jtPart, ICadPart part) {
                byte[] brep;
                int size;
                part.GetBrepData(out brep, out size);
                // The buffer may be longer than the data: only its first size bytes are written,
                // and nothing is written when size is 0.
                if (size > 0) {
                    jtPart->SetBrep(brep.Take(size).ToArray());
                }
                PartMesh mesh = part.GetMesh();
                if (mesh == null) {
                    return;
                }
                var vertices = new Dictionary<long, int>();
                var faceIds = new Dictionary<int, int>();
                // Registered before any face is written, so the part has an entry even when its
                // mesh has no faces.
                faceIdsByPart[part.Id] = faceIds;
                for (int index = 0; index < mesh.TriStripFaceList.Count; index++) {
                    TriStripFace face = mesh.TriStripFaceList[index];
                    // For example, face index 0 with FacePid 7 is written as face 7 when
                    // ExportMeshFacePids is set, and as face 1 otherwise; either way faceIds maps
                    // 7 to the id used.
                    int faceId = options.ExportMeshFacePids ? face.FacePid : index + 1;
                    faceIds[face.FacePid] = faceId;
                    int jtFace = jtPart->AddFace(faceId, face.HasColorAttribute && !options.ConcealColors ? ToRgba(face.Color) : null);
                    foreach (TriStrip strip in face.StripData) {
                        // Every other triangle of a strip turns the other way.
                        for (int k = 0; k + 2 < strip.vertexList.Count; k++) {
                            // For k = 0 this gives strip vertices 0, 1, 2, and for k = 1 it gives
                            // 2, 1, 3, so all triangles of the strip share one winding.
                            int first = strip.vertexList[k + k % 2];
                            int second = strip.vertexList[k + 1 - k % 2];
                            jtPart->AddTriangle(jtFace, Vertex(jtPart, mesh, vertices, first), Vertex(jtPart, mesh, vertices, second), Vertex(jtPart, mesh, vertices, strip.vertexList[k + 2]));
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the toolkit vertex of a mesh vertex, adding it once per distinct position
            /// and normal pair; the dictionary passed in shares vertices across all faces and
            /// strips of the part.
            /// </summary>
            private static int Vertex(JtkPart* jtPart, PartMesh mesh, Dictionary<long, int> vertices, int meshVertex) {
                int position = mesh.Vertex2PositionMap[meshVertex];
                int normal = mesh.Vertex2NormalMap[meshVertex];
                // The position goes in the high 32 bits and the normal in the low ones; the uint
                // cast keeps the normal's bits out of the high half. For example, position 3 with
                // normal 5 gives 3 × 2^32 + 5 = 12884901893.
                long key = ((long)position << 32) | (uint)normal;
                int vertex;
                if (!vertices.TryGetValue(key, out vertex)) {
                    Coords3f p = mesh.PositionList[position];
                    Coords3f n = mesh.NormalList[normal];
                    // Six floats per vertex: position x, y, z, then normal x, y, z.
                    vertex = jtPart->AddVertex(new[] { p.x, p.y, p.z, n.x, n.y, n.z });
                    vertices.Add(key, vertex);
                }
                return vertex;
            }

            /// <summary>
            /// A PMI entity for each annotation of the component: name, type, display lines and
            /// the faces and edges it is associated with.
            /// </summary>
            private void WriteGdt(ICadDagComponent component) {
                JtkHierarchy* node = gdtInfo.GetJtNode(component.Id);
                foreach (var gdt in component.GdtAnnotationsNotDeleted) {
                    // The PMI entity is created under the component's own node.
                    JtkPMIEntity* pmi = JtGlobalFunctions.CreatePmiEntity(JtkEntity.TypeID.JtkPMIENTITY, (JtkUnitHierarchy*)node);
                    pmi->SetName(gdt.Name ?? "");
                    pmi->SetPmiType((int)gdt.GdtType);
                    foreach (var group in gdt.VisualRepresentation.PrimitiveGroups) {
                        bool lines = group.GroupPrimitiveType == PrimitiveType.Lines;
                        // Only line and line-strip groups are written; groups of any other
                        // primitive type are skipped.
                        if (!lines && group.GroupPrimitiveType != PrimitiveType.LineStrip && group.GroupPrimitiveType != PrimitiveType.LINE_STRIP_NV) {
                            continue;
                        }
                        foreach (var indices in group.VertexIndexData) {
                            // Lines are taken in pairs, one polyline per segment, while a strip
                            // becomes one polyline of all its indices. For example, six line
                            // indices give three two-point polylines.
                            for (int start = 0; start < indices.Count; start += lines ? 2 : indices.Count) {
                                pmi->AddPolyline(indices.Skip(start).Take(lines ? 2 : indices.Count).SelectMany(index => {
                                    var point = gdt.VisualRepresentation.GetVertex(index).ToCoords3f();
                                    // Passing through decimal writes each float coordinate as its
                                    // short decimal value, so 0.1f becomes 0.1 rather than
                                    // 0.100000001490116.
                                    return new[] { (double)(decimal)point.x, (double)(decimal)point.y, (double)(decimal)point.z };
                                }).ToArray());
                            }
                        }
                    }
                    // Only face and edge associations are written, and only onto part nodes made
                    // by this export.
                    foreach (CoreEntityId association in gdt.GdtAssociations.Where(association => association.EntityType == EntityType.Face || association.EntityType == EntityType.Edge)) {
                        JtkHierarchy* partNode = gdtInfo.GetJtNode(association.ParentId);
                        Dictionary<int, int> faceIds;
                        int faceId;
                        if (partNode == null || partNode->Type() != JtkEntity.TypeID.JtkPART) {
                            continue;
                        }
                        bool isFace = association.EntityType == EntityType.Face;
                        // A face id goes through the part's face id map when that part's mesh was
                        // written and the face is in it. Edge ids, and faces not found in the map,
                        // keep the entity id.
                        int id = isFace && faceIdsByPart.TryGetValue(association.ParentId, out faceIds) && faceIds.TryGetValue(association.EntityId, out faceId) ? faceId : association.EntityId;
                        pmi->AddAssociation((JtkPart*)partNode, isFace, id);
                    }
                    // Records the annotation's PMI id so that the model-view pass can refer to it.
                    gdtInfo.AddGdtId(gdt.Id, node, (int)gdt.GdtType, pmi->Id());
                }
            }
        }
    }
}
