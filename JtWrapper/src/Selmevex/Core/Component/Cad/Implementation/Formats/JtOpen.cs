/*
 * Reads a JT file into a CAD document through the native JT toolkit, and holds the helpers that
 * both directions share: the translation logger, the "(root id node id)" id format, and unit,
 * matrix and colour conversions. ImportJtFile reads the native tree and runs a JtImport. JtImport
 * first builds components and instances recursively, recording every assembly and part node it
 * meets, then makes passes over those nodes in a fixed order: annotations, then part shapes, then
 * model views. Node ids link the passes through dictionaries of components, levels and PMI owners
 * and through the ViewInfo, and the static JtPmi state is cleared at the start of each import.
 * Translations and points are multiplied by the metres per unit of their node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats {
    /// <summary>
    /// The wrapper over the JT toolkit: reads a JT file into a CAD document (ImportJtFile) and
    /// writes a CAD document to a JT file (ExportJtFile). Its helpers are the functions of
    /// JtGlobalFunctions; their shared state (JtPmi, the logger) allows one translation at a time.
    /// </summary>
    public static unsafe partial class JtOpen {
        /// <summary>
        /// The logger of the running translation, writing to the file the JTDebugFileName
        /// environment variable names.
        /// </summary>
        public static TranslationLogger logger = JtGlobalFunctions.CreateLogger();

        /// <summary>
        /// The id of a node as "(root id node id)": the id of the root node of its file and its own.
        /// </summary>
        public static string GetJtkId(JtkHierarchy* node) {
            // For example, node 34 in a file whose root id is 12 gives "(12 34)".
            return string.Format(CultureInfo.InvariantCulture, "({0} {1})", node->RootId(), node->Id());
        }

        /// <summary>
        /// The root id of an id of the "(root id node id)" form, or null for other text.
        /// </summary>
        public static string GetRootIdFromEntityIdString(string entityIdString) {
            // "(12 34)" gives "12". Null gives null, as does text with no space, a space before
            // index 2, or a first character other than "(".
            int space = entityIdString == null ? -1 : entityIdString.IndexOf(' ');
            if (space < 2 || !entityIdString.StartsWith("(", StringComparison.Ordinal)) {
                return null;
            }
            return entityIdString.Substring(1, space - 1);
        }

        /// <summary>
        /// Reads the JT file into the document: product structure with names, transforms and
        /// attributes, parts (through the EBOM, b-rep or mesh loader of the import options), colours,
        /// PMI annotations and model views, in metres; then wrapper assemblies are removed as the
        /// options ask. The file's root becomes the document's root assembly when the document has
        /// none, else it is instanced in it.
        /// </summary>
        public static IOutputArgs ImportJtFile(string fileName, JtImportOptions importOptions, ICadDocument cadDoc, int actionId) {
            using (StartLogger())
            using (new LogScope(logger, "ImportJtFile")) {
                JtkHierarchy* root;
                try {
                    // Only read, format and access errors become a failed result; other exceptions
                    // propagate.
                    root = JtkHierarchy.Read(fileName);
                } catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException) {
                    logger.LogException(e);
                    return CoreOutputArgs.Fail("Could not read the JT file '" + fileName + "': " + e.Message);
                }
                try {
                    // The native tree is deleted whether the import returns or throws.
                    return new JtImport(root, importOptions, cadDoc, actionId).Import();
                } finally {
                    root->Delete();
                }
            }
        }

        /// <summary>
        /// Starts the translation's logger on the debug file; disposing the result closes the file,
        /// so that it holds every line, and leaves a logger without a file for later calls.
        /// </summary>
        private static IDisposable StartLogger() {
            // Any logger still open from an earlier call is closed before the new one is made.
            logger?.Dispose();
            logger = JtGlobalFunctions.CreateLogger();
            return new LoggerRun();
        }

        private sealed class LoggerRun : IDisposable {
            public void Dispose() {
                // After disposal the field holds a logger built with the builder's defaults, so
                // logging between translations still has a target.
                logger.Dispose();
                logger = new TranslationLoggerBuilder().Build();
            }
        }

        /// <summary>
        /// Metres per unit.
        /// </summary>
        internal static double MetresPer(JtkUnits units) {
            // Metres, and any unit not listed, give 1.0.
            switch (units) {
                case JtkUnits.JtkMICROMETERS: return 1e-6;
                case JtkUnits.JtkMILLIMETERS: return 1e-3;
                case JtkUnits.JtkCENTIMETERS: return 1e-2;
                case JtkUnits.JtkDECIMETERS: return 0.1;
                case JtkUnits.JtkKILOMETERS: return 1000.0;
                case JtkUnits.JtkINCHES: return 0.0254;
                case JtkUnits.JtkFEET: return 0.3048;
                case JtkUnits.JtkYARDS: return 0.9144;
                case JtkUnits.JtkMILES: return 1609.344;
                case JtkUnits.JtkMILS: return 2.54e-5;
                default: return 1.0;
            }
        }

        internal static Matrix4x4 ToMatrix(double[] values, double scale) {
            // Null values give the default matrix. Only the translation terms M41, M42 and M43 are
            // scaled; for example, a translation of 250 in millimetres with scale 0.001 becomes
            // 0.25.
            var matrix = values == null ? new Matrix4x4() : new Matrix4x4(values);
            matrix.M41 *= scale;
            matrix.M42 *= scale;
            matrix.M43 *= scale;
            return matrix;
        }

        internal static Color4f ToColor(float[] rgba) {
            // The four components are in R, G, B, A order; null stays null in both directions.
            return rgba == null ? null : new Color4f(rgba[0], rgba[1], rgba[2], rgba[3]);
        }

        internal static float[] ToRgba(Color4f color) {
            return color == null ? null : new[] { color.R, color.G, color.B, color.A };
        }

        /// <summary>
        /// Takes three consecutive values from start. Callers pass a scale of 1.0 for directions
        /// and normals, which have no unit.
        /// </summary>
        private static Vector3d Point(double[] values, int start, double scale) {
            return new Vector3d(values[start] * scale, values[start + 1] * scale, values[start + 2] * scale);
        }

        private sealed class JtImport {
            private readonly JtkHierarchy* root;
            private readonly JtImportOptions options;
            private readonly ICadDocument cadDoc;
            private readonly ICadProduct product;
            private readonly int actionId;
            /// <summary>
            /// Links instances, annotations and views by JT id across the passes.
            /// </summary>
            private readonly ViewInfo viewInfo = new ViewInfo();
            /// <summary>
            /// Component per node id, so a node reached again through another instance is not built
            /// twice.
            /// </summary>
            private readonly Dictionary<int, ICadDagComponent> components = new Dictionary<int, ICadDagComponent>();
            /// <summary>
            /// Level per node id: 0 for the root component and one more per instance step, kept
            /// from the first visit. InScope reads it for the TopLevel scope.
            /// </summary>
            private readonly Dictionary<int, int> levels = new Dictionary<int, int>();
            /// <summary>
            /// Every assembly and part node, in the order first met; the later passes run over this
            /// list.
            /// </summary>
            private readonly List<IntPtr> unitNodes = new List<IntPtr>();
            /// <summary>
            /// The node that owns each PMI entity id. ReadPmi fills it and ShowGdt reads it.
            /// </summary>
            private readonly Dictionary<int, IntPtr> pmiOwners = new Dictionary<int, IntPtr>();
            /// <summary>
            /// Instance colours are held until the final occurrences exist, after wrapper removal.
            /// </summary>
            private readonly List<KeyValuePair<ICadInstance, Color4f>> instanceColors = new List<KeyValuePair<ICadInstance, Color4f>>();

            public JtImport(JtkHierarchy* root, JtImportOptions options, ICadDocument cadDoc, int actionId) {
                this.root = root;
                this.options = options;
                this.cadDoc = cadDoc;
                product = cadDoc.GetProduct();
                this.actionId = actionId;
            }

            public IOutputArgs Import() {
                JtPmi.Clear();
                // A root assembly node becomes the document's root when the document has none.
                // Otherwise, for a part root or an existing root assembly, the file's root is
                // wrapped in an instance that uses the root's own units as the parent scale.
                if (product.RootAssembly == null && root->Type() == JtkEntity.TypeID.JtkASSEMBLY) {
                    Component(root, 0, product.CreateRootAssembly());
                } else {
                    (product.RootAssembly ?? product.CreateRootAssembly()).AddInstance(Instance(root, root, 0));
                }
                // Occurrences must exist before ReadPmi, which records the first occurrence of
                // each annotation's component.
                product.RebuildOccurrenceTree();

                foreach (var node in unitNodes) {
                    ReadPmi((JtkHierarchy*)node);
                }
                // One kernel reference, starting null, is passed by ref through every part load.
                ICadKernel kernel = null;
                // Parts load after every PMI entity has been read, since the part loaders resolve
                // the associations collected in JtPmi.
                foreach (var node in unitNodes.Where(node => ((JtkHierarchy*)node)->Type() == JtkEntity.TypeID.JtkPART)) {
                    LoadPart((JtkPart*)node, ref kernel);
                }
                // Views come last because ShowGdt needs the pmiOwners entries and the annotations
                // that ReadPmi made.
                foreach (var node in unitNodes) {
                    ReadModelViews((JtkHierarchy*)node);
                }

                JtGlobalFunctions.RemoveWrapperAssemblies(actionId, product, options);
                // Rebuilt again because removing wrapper assemblies changes the occurrences that
                // the colours are set on.
                product.RebuildOccurrenceTree();
                var colorMap = new Dictionary<CadDocBreadCrumbPath, Color4f>();
                foreach (var instanceColor in instanceColors) {
                    foreach (var occurrence in instanceColor.Key.InstanceOccurrences.OfType<ICadPartOccurrence>()) {
                        JtGlobalFunctions.SetOverrideColor(colorMap, occurrence, instanceColor.Value);
                    }
                }
                // The colour map goes to the document only when some instance colour was applied.
                if (colorMap.Count > 0) {
                    cadDoc.ShelveTemporaryData(colorMap);
                }
                return CoreOutputArgs.Succeed();
            }

            private bool InScope(EScope scope, JtkHierarchy* node) {
                // TopLevel matches only level 0, the root component; any scope other than All and
                // TopLevel matches no node.
                return scope == EScope.All || (scope == EScope.TopLevel && levels[node->Id()] == 0);
            }

            private static double Scale(JtkHierarchy* unitNode) {
                return MetresPer(((JtkUnitHierarchy*)unitNode)->Units());
            }

            /// <summary>
            /// The component of an assembly or part node, made with its instances the first time.
            /// </summary>
            private ICadDagComponent Component(JtkHierarchy* node, int level, ICadDagComponent made = null) {
                ICadDagComponent component;
                if (components.TryGetValue(node->Id(), out component)) {
                    return component;
                }
                bool isPart = node->Type() == JtkEntity.TypeID.JtkPART;
                // made is the root assembly that Import has already created; otherwise a part or
                // an assembly is created according to the node type.
                component = made ?? (isPart ? (ICadDagComponent)product.CreateCadPart() : product.CreateCadAssembly());
                // Registered before the children are visited, so a node reached again, even from
                // within its own subtree, returns this component.
                components.Add(node->Id(), component);
                levels.Add(node->Id(), level);
                unitNodes.Add((IntPtr)node);
                component.Name = component.PublishedName = node->Name();
                component.ActionId = actionId;
                // Attributes and the original units attribute are added only when the attribute
                // scope covers the node.
                if (InScope(options.ImportAttributesScope, node)) {
                    AddAttributes(node, component);
                    JtGlobalFunctions.AddOriginalUnitsAttribute(component, ((JtkUnitHierarchy*)node)->Units());
                }
                if (isPart) {
                    ((ICadPart)component).DefaultColor = ToColor(node->Color()) ?? options.DefaultPartColor;
                } else {
                    // Each child becomes an instance whose transform is scaled by this node's
                    // units.
                    for (int i = 0; i < node->ChildCount(); i++) {
                        ((ICadAssembly)component).AddInstance(Instance(node->Child(i), node, level + 1));
                    }
                }
                return component;
            }

            /// <summary>
            /// The instance of a child node of the parent: an instance node, or an assembly or part
            /// placed directly. Level is the level of the component it instances.
            /// </summary>
            private ICadInstance Instance(JtkHierarchy* child, JtkHierarchy* parent, int level) {
                bool isInstance = child->Type() == JtkEntity.TypeID.JtkINSTANCE;
                var instance = product.CreateCadInstance();
                instance.Name = instance.PublishedName = child->Name();
                instance.ActionId = actionId;
                // The transform is in the parent's units, so it is scaled by the parent's metres
                // per unit.
                instance.SetTransform(ToMatrix(child->Transform(), Scale(parent)));
                // Every instance is recorded under its child's JT id, whether from an instance
                // node or a directly placed child, so that view occurrence paths can find it.
                viewInfo.jtId2CadInstanceDictionary[GetJtkId(child)] = instance;
                if (isInstance) {
                    // An instance node's attributes are read only with scope All, never with
                    // TopLevel.
                    if (options.ImportAttributesScope == EScope.All) {
                        AddAttributes(child, instance);
                    }
                    if (child->Color() != null) {
                        // The colour is kept for Import, which applies it to the instance's part
                        // occurrences once the tree is final.
                        instanceColors.Add(new KeyValuePair<ICadInstance, Color4f>(instance, ToColor(child->Color())));
                    }
                }
                // An instance node points at its original node; a directly placed child is itself
                // the component.
                instance.ReferencedEntity = Component(isInstance ? child->Original() : child, level);
                return instance;
            }

            private void AddAttributes(JtkHierarchy* node, ICadEntity entity) {
                foreach (var attribute in node->Attributes()) {
                    // Names in SuppressedAttributeNamesList are skipped; a null list suppresses
                    // nothing.
                    if (options.SuppressedAttributeNamesList == null || !options.SuppressedAttributeNamesList.Contains(attribute.Key)) {
                        // The NX format reads the NX ids that an NX translator's JT keeps as CADID as uint.
                        object value = options.ClientFormatType == EClientFormatType.NXAdvancedFormat && attribute.Key == "CADID" ? Convert.ToUInt32(attribute.Value, CultureInfo.InvariantCulture) : attribute.Value;
                        entity.AddImportedAttributeValue(attribute.Key, value, actionId);
                    }
                }
            }

            /// <summary>
            /// The annotations of the node's PMI entities, with their display lines and the
            /// associations the part loaders resolve.
            /// </summary>
            private void ReadPmi(JtkHierarchy* node) {
                if (!InScope(options.ImportPmiScope, node)) {
                    return;
                }
                var component = components[node->Id()];
                string nodeId = GetJtkId(node);
                double scale = Scale(node);
                for (int i = 0; i < node->PmiCount(); i++) {
                    JtkPMIEntity* pmi = node->Pmi(i);
                    // Model views share this PMI list and are read in ReadModelViews.
                    if (pmi->Type() != JtkEntity.TypeID.JtkPMIENTITY) {
                        continue;
                    }
                    pmiOwners[pmi->Id()] = (IntPtr)node;
                    // The pid combines the PMI type, the owner node's id and the PMI id; ShowGdt
                    // rebuilds the same pid from a view's entry.
                    string pid = JtGlobalFunctions.MakePmiId(pmi->PmiType(), nodeId, pmi->Id());
                    var gdt = component.CreateCadGdtAnnotation(pid, (GdtType)pmi->PmiType());
                    gdt.Name = gdt.PublishedName = pmi->Name();
                    gdt.ActionId = actionId;
                    foreach (var polyline in pmi->Polylines()) {
                        var group = gdt.VisualRepresentation.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, Color4f.Black);
                        var indices = new List<int>();
                        // Each polyline holds x, y, z triples; each point becomes a vertex in
                        // metres, and the whole polyline becomes one line strip.
                        for (int point = 0; point < polyline.Length; point += 3) {
                            indices.Add(gdt.VisualRepresentation.AddVertex(Point(polyline, point, scale)));
                        }
                        gdt.VisualRepresentation.AddVertexIndexList(group, indices);
                    }
                    component.AddGdt(gdt);
                    viewInfo.AddGdt(pid, gdt);
                    // The component's first occurrence is where views show the annotation. A
                    // component with no occurrence gets no breadcrumb, and ShowGdt then skips the
                    // annotation.
                    var occurrence = component.Occurrences.FirstOrDefault();
                    if (occurrence != null) {
                        viewInfo.AddGdtBreadCrumb(pid, occurrence.BreadCrumbPath);
                    }
                    JtPmi.pmiIdToCadDocGdtMap[pmi->Id()] = gdt;
                    for (int j = 0; j < pmi->AssociationCount(); j++) {
                        // Associations are grouped by the root id of the associated part's file,
                        // then by the part's full id, which is how the part loaders look them up.
                        string partId = GetJtkId((JtkHierarchy*)pmi->AssociationPart(j));
                        string rootId = GetRootIdFromEntityIdString(partId);
                        Dictionary<string, List<GdtAssociationId>> byPart;
                        if (!JtPmi.ownerIdToGdtCADIdToAssociationList.TryGetValue(rootId, out byPart)) {
                            byPart = new Dictionary<string, List<GdtAssociationId>>();
                            JtPmi.ownerIdToGdtCADIdToAssociationList.Add(rootId, byPart);
                        }
                        List<GdtAssociationId> associations;
                        if (!byPart.TryGetValue(partId, out associations)) {
                            associations = new List<GdtAssociationId>();
                            byPart.Add(partId, associations);
                        }
                        associations.Add(new GdtAssociationId { gdtAnnotation = gdt, entityType = pmi->AssociationIsFace(j) ? EntityType.Face : EntityType.Edge, id = pmi->AssociationId(j) });
                    }
                }
            }

            private void LoadPart(JtkPart* jtPart, ref ICadKernel kernel) {
                var part = (ICadPart)components[((JtkHierarchy*)jtPart)->Id()];
                // A part that fails to load stays in the document; the failure becomes a warning
                // both in the log and in the action's import report.
                IOutputArgs result = JtGlobalFunctions.LoadPart(jtPart, Scale((JtkHierarchy*)jtPart), options, ref kernel, cadDoc, ref part, actionId);
                if (!result.Success) {
                    string message = "Part '" + part.Name + "': " + result.ErrorMessage;
                    logger.Log(LogLevel.Warning, message);
                    cadDoc.GetOrCreateImportExportReport(actionId).AddLogLine(message);
                }
            }

            /// <summary>
            /// The named views of the node's PMI model views: camera, clipping planes, the
            /// occurrences and annotations they show, and where they place instances.
            /// </summary>
            private void ReadModelViews(JtkHierarchy* node) {
                if (!InScope(options.ImportPmiScope, node)) {
                    return;
                }
                var component = components[node->Id()];
                var owner = (JtkUnitHierarchy*)node;
                double scale = Scale(node);
                for (int i = 0; i < node->PmiCount(); i++) {
                    if (node->Pmi(i)->Type() != JtkEntity.TypeID.JtkPMIMODELVIEW) {
                        continue;
                    }
                    var modelView = (JtkPMIModelView*)node->Pmi(i);
                    string viewId = node->Pmi(i)->Id().ToString(CultureInfo.InvariantCulture);
                    INamedView view = product.CreateNamedView(node->Pmi(i)->Name(), RenderMode.Solid, actionId, component);
                    component.AddView(view);
                    bool parallel;
                    // Camera values: 0–2 position, 3–5 up vector, 6–8 view direction, 9 target
                    // distance, 10 window size, 11 field of view. Only the position and the two
                    // lengths are scaled.
                    double[] camera = modelView->Camera(out parallel);
                    if (camera != null) {
                        view.Projection = parallel ? EViewProjectionMode.Parallel : EViewProjectionMode.Perspective;
                        view.Position = Point(camera, 0, scale);
                        view.UpVector = Point(camera, 3, 1.0);
                        view.ViewDirection = Point(camera, 6, 1.0);
                        view.TargetDistance = (float)(camera[9] * scale);
                        view.WindowSize = (float)(camera[10] * scale);
                        view.FieldOfView = (float)camera[11];
                    }
                    viewInfo.AddView(component.Id, owner, viewId, view);
                    foreach (var plane in modelView->ClippingPlanes()) {
                        // The plane's point is scaled to metres, but its normal is not.
                        view.AddClippingPlane(new Plane3d(Point(plane, 0, scale), Point(plane, 3, 1.0)));
                    }
                    foreach (var shown in modelView->Shown()) {
                        // Key 0 lists the instance node ids of an occurrence path; any other key
                        // is a PMI type, with the PMI id as its value.
                        if (shown.Key == 0) {
                            var path = OccurrencePath(component, shown.Value);
                            if (path != null) {
                                viewInfo.ViewAddEntityToShow(view, new TemporaryOccurrencesFingerprint(path));
                            }
                        } else {
                            viewInfo.AddViewGdtId(owner, viewId, shown.Key, shown.Value);
                            ShowGdt(view, shown.Key, int.Parse(shown.Value, CultureInfo.InvariantCulture));
                        }
                    }
                    for (int p = 0; p < modelView->PlacementCount(); p++) {
                        int transformId = modelView->PlacementTransformId(p);
                        // Placement transforms are scaled like instance transforms and are kept by
                        // transform id.
                        viewInfo.pmiIdToTransformMap[transformId] = ToMatrix(modelView->PlacementTransform(p), scale);
                        viewInfo.AddViewGdtId(owner, viewId, 118, transformId.ToString(CultureInfo.InvariantCulture));
                        viewInfo.AddViewTransform(owner, transformId, GetJtkId(modelView->PlacementInstance(p)));
                    }
                }
            }

            /// <summary>
            /// The path from the component down the instance nodes of the ids, or null when one of
            /// them made no instance.
            /// </summary>
            private CadDocBreadCrumbPath OccurrencePath(ICadDagComponent component, string instanceNodeIds) {
                // Each instance node id adds two ids, the instance's and its component's. For
                // example, "5 9" gives the component, then the instance made from node 5 and its
                // component, then the instance made from node 9 and its component.
                var path = new CadDocBreadCrumbPath();
                path.AddId(component.Id);
                foreach (var id in instanceNodeIds.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                    // Ids are node ids, looked up from the file's root node.
                    JtkHierarchy* instanceNode = root->FindNode(int.Parse(id, CultureInfo.InvariantCulture));
                    ICadInstance instance;
                    if (instanceNode == null || !viewInfo.jtId2CadInstanceDictionary.TryGetValue(GetJtkId(instanceNode), out instance)) {
                        logger.Log(LogLevel.Warning, "A view shows an unknown occurrence: " + instanceNodeIds);
                        return null;
                    }
                    path.AddId(instance.Id);
                    path.AddId(instance.ReferencedEntity.Id);
                }
                return path;
            }

            /// <summary>
            /// Shows the annotation of the PMI entity in the view, where its component first occurs.
            /// </summary>
            private void ShowGdt(INamedView view, int pmiType, int pmiId) {
                IntPtr pmiOwner;
                // A PMI entity that ReadPmi did not read, such as one outside the PMI scope, is
                // not shown.
                if (!pmiOwners.TryGetValue(pmiId, out pmiOwner)) {
                    return;
                }
                string pid = JtGlobalFunctions.MakePmiId(pmiType, GetJtkId((JtkHierarchy*)pmiOwner), pmiId);
                var gdt = viewInfo.FindPmiAnnotationById(pid);
                var crumbs = viewInfo.GetGdtBreadCrumb(pid);
                // The annotation is shown only when both it and its component's first occurrence
                // were recorded.
                if (gdt != null && crumbs != null) {
                    viewInfo.ViewAddEntityToShow(view, ((TemporaryGdtFingerprint)gdt.TemporaryFingerprint).WithSpecifiedOccurrence(crumbs));
                }
            }
        }
    }
}
