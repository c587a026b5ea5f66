/*
 * Post-processes a CAD document after a JT file is read into it, and runs the guarded entry point
 * that reads the document. Before the read, ReadJTFileAndPostProcess records the highest existing
 * ids of parts, assemblies, annotations, instances and supplemental geometry, and the current
 * root-assembly instances. Later steps use those values to act only on objects the read added. It
 * then applies view clips, cut views, attribute, wireframe and PMI binding, view reordering, an
 * occurrence tree rebuild, re-tessellation and optional cross-section caps, in that order. Both
 * paths share the logger field and maps such as viewIdToXYClipsMap, viewIdToCutViewsMap and
 * cadIdToPmiMap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Collections.ObjectModel;
using Selmevex.Core.Framework.Documents.Script.Commands;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats

{
    public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
    {
        /// <summary>
        /// Returns an empty collection when the product has no root assembly. It is called before
        /// and after the read so that the difference between the two results identifies the root
        /// instance added by the import.
        /// </summary>
        private static IEnumerable<int> GetRootAssemblyInstanceIds(ICadDocument cadDocument)
        {
            Collection<int> parentOccurrenceIds = new Collection<int>();
            if (cadDocument.GetProduct().RootAssembly == null)
            {
                return parentOccurrenceIds;
            }

            foreach (var instance in cadDocument.GetProduct().RootAssembly.Instances)
            {
                parentOccurrenceIds.Add(instance.Id);
            }

            return parentOccurrenceIds;
        }

        /// <summary>
        /// Rebuilds one part's mesh from its brep using the given controls. The result starts as
        /// successful, so a part with no brep returns success at once, with no timestamp update or
        /// observer notification.
        /// </summary>
        private IOutputArgs TessellateBrep(ICadPart part, MeshControls meshSettings, ICadDocument cadDocument)
        {
            IOutputArgs outputArgs = new CoreOutputArgs()
            {
                Success = true
            };
            if (part.GetBrep() == null)
                return outputArgs;


            // The key joins the part's own key with the mesh settings key, sized by the part's
            // bounding box. When the part already holds a mesh under the same key, tessellation is
            // skipped, but the timestamp update and the ReplaceFacets notification below still
            // run.
            string processKey = part.GetProcessKey() + meshSettings.MakeProcessKey(part.BBox.Size());
            // The current shared mesh is fetched before SetMesh replaces it, so this part's
            // reference to it can be released afterwards.
            var sharableMesh = part.FindMesh();
            if (!part.HasExistingMeshWithSameProcessKey(processKey))
            {
                // The kernel is shut down at the end of this block even when NewSourceBrep returns
                // null and nothing is tessellated.
                ICadKernel cadKernel_NX = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();

                part.SetMeshControls(meshSettings);

                var nxCadPart = part.NewSourceBrep(cadKernel: cadKernel_NX);

                // create tesselated PartMesh
                if (nxCadPart != null)
                {
                    PartMesh partMesh = new PartMesh();
                    // These defaults are overwritten through the out parameters of whichever
                    // tessellation call runs.
                    uint maxNormalAngleError = 0;
                    bool nurbs = false;
                    IOutputArgs tessellateArgs;

                    if (meshSettings.IncorporateClippingPlanes)
                    {
                        // pick the most perpendicular clipping plane to the view direction

                        var clippingPlanes = new System.Collections.Generic.HashSet<Plane3d>();

                        // At most one plane is taken from each view that has clipping planes, and
                        // the planes are gathered into a set.
                        foreach (INamedView cadView in cadDocument.GetProduct().Views)
                        {
                            if (cadView.ClippingPlaneCount > 0)
                            {
                                var cadViewClippingPlanes = cadView.ClippingPlanes.ToList();

                                // A view with a single clipping plane uses it directly, with no
                                // comparison.
                                var clipPlane = cadViewClippingPlanes[0];
                                if (cadView.ClippingPlaneCount > 1)
                                {
                                    Vector3d viewDir = cadView.ViewDirection;
                                    viewDir.NormalizeInPlace();

                                    Vector3d clipDir = clipPlane.NormalVector;
                                    clipDir.NormalizeInPlace();
                                    // The normal is negated before the dot product, so the chosen
                                    // plane is the one whose reversed normal points most along the
                                    // view direction. Both vectors are normalized, so the dot is
                                    // the cosine of their angle. Example: view (0,0,1) with
                                    // normals (0,0,-1) and (1,0,0) gives negated vectors (0,0,1)
                                    // and (-1,0,0), dots 1 and 0, so the first plane wins.
                                    clipDir = clipDir.Scale(-1.0);

                                    double maxDot = viewDir.Dot(clipDir);

                                    // Starts at index 1 because plane 0 is already the candidate.
                                    // The strict comparison keeps the earliest plane when two
                                    // planes tie.
                                    for (int i = 1; i <  cadViewClippingPlanes.Count; ++i)
                                    {
                                        clipDir = cadViewClippingPlanes[i].NormalVector;
                                        clipDir.NormalizeInPlace();
                                        clipDir = clipDir.Scale(-1.0);

                                        double dot = viewDir.Dot(clipDir);
                                        if (dot > maxDot)
                                        {
                                            clipPlane = cadViewClippingPlanes[i];
                                            maxDot = dot;
                                        }
                                    }
                                }

                                clippingPlanes.Add(clipPlane);
                            }
                        }

                        tessellateArgs = nxCadPart.TessellateAfterIntersectingWithClippingPlanes(meshSettings, clippingPlanes.ToList(), ref partMesh, out maxNormalAngleError, out nurbs);
                    }
                    else
                    {
                        tessellateArgs = nxCadPart.Tessellate(meshSettings, ref partMesh, out maxNormalAngleError, out nurbs);
                    }

                    // The old mesh is released and replaced only on success. On failure the part
                    // keeps its previous mesh and only the error is passed back.
                    if (tessellateArgs.Success)
                    {
                        if (sharableMesh != null)
                        {
                            // Both the shared mesh's count for this part and the part's own mesh
                            // count are lowered before the new mesh is stored under the new
                            // process key.
                            sharableMesh.DecrementRefCount(part);
                        }
                        part.DecrementMeshRefCount();
                        part.SetMesh(processKey, partMesh, meshSettings, maxNormalAngleError, nurbs);
                        // Nx Mesh has been stripped of degenerate triangles, update cadPart Bbox
                        part.BBox.Set(partMesh.GetBBox());
                    }

                    // The temporary source brep is deleted whether or not tessellation succeeded.
                    nxCadPart.Delete();

                    outputArgs.Success = tessellateArgs.Success;
                    outputArgs.ErrorMessage = tessellateArgs.ErrorMessage;
                }
                cadKernel_NX.KernelShutdown(true);
            }

            // Reached after a fresh tessellation and also when an existing mesh already matched
            // the key.
            part.UpdateTimestamp();
            part.NotifyObservers(null, DocUpdateType.ReplaceFacets);

            return outputArgs;
        }

        /// <summary>
        /// Builds one set of mesh controls from the import preferences and retessellates every part
        /// of the product that has geometry, not only the parts just imported. The facet angle is
        /// converted from degrees to radians; for example, 30 becomes about 0.5236.
        /// </summary>
        private void ApplyMeshTessellation(ref ICadDocument cadDocument, NXAdvancedFileFormatImportPreferences importPreferences)
        {
            double facetAngleRadian = importPreferences.MeshFacetAngle * Math.PI / 180.0;
            double chordHeight = importPreferences.MeshChordHeight;
            bool useClipPlanes = importPreferences.IncorporateClippingPlanes;
            bool join = importPreferences.JoinVertexData;

            // Ensure that the tessellation tool has been initialized.
            CadTessellateTool tessTool = new CadTessellateTool();
            tessTool.Init(cadDocument);

            var parts = cadDocument.GetProduct().Parts;
            foreach (var part in parts)
            {
                if (part.HasGeometry)
                {
                    // A part is processed when it has no faces or still has a brep. A part with
                    // neither still gets a successful result, because TessellateBrep returns
                    // success when there is no brep.
                    if ((part.GetFaces().Count() == 0) || (part.GetBrep() != null))
                    {
                        MeshControls meshControls = new MeshControls(facetAngleRadian, chordHeight, 0.0, TessellationType.Default, 0.0, 0.0, false, 0.0, 0.0, 0.0, EMeshGeneration.SmoothNormalAcrossEdge, true, useClipPlanes, join, false);

                        var outputArgs = TessellateBrep(part, meshControls, cadDocument); 
                        if (outputArgs.Success)
                        {
                            // After a successful result, the part's brep reference is dropped and
                            // its visualization signatures are rebuilt.
                            part.DecrementBrepRefCount();
                            part.BuildVizSignaturesLeaveFacePids();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the JT file into the document and runs the post-processing steps in order. Returns
        /// at once with the read's result if the read fails; otherwise returns that same result
        /// after all steps have run.
        /// </summary>
        public IOutputArgs ReadJTFileAndPostProcess(ICadDocument cadDocument,
            string jtFilePath,
            int importActionId,
            NXAdvancedFileFormatImportPreferences importPreferences,
            ProgressTracker progressTracker)
        {
            IOutputArgs outputArgs = new CoreOutputArgs()
            {
                Success = false
            };
            ICadProduct cadProduct = cadDocument.GetProduct();
            bool needToCreateDefaultView = false;
            // remember highest ID values for instances and parts before reading the file, because we will
            // remove objects later that were loaded into memory during tessellation
            int highestPartId = -1;
            int highestAssemblyId = -1;
            int highestGdtAnnotationId = -1;
            int highestInstanceId = -1;
            int highestSupplGeomId = -1;


            // A maximum of -1 means none existed. Example: if the parts present have ids 3 and 7,
            // highestPartId is 7, and later filters on Id > 7 pick out only parts created by this
            // read.
            var parts = cadProduct.Parts;
            if (parts.Any())
                highestPartId = parts.Max(s => s.Id);

            var assemblies = cadProduct.Assemblies;
            if (assemblies.Any())
                highestAssemblyId = assemblies.Max(s => s.Id);

            var annotations = cadProduct.GdtAnnotations;
            if (annotations.Any())
                highestGdtAnnotationId = annotations.Max(s => s.Id);

            var instances = cadProduct.Instances;
            if (instances.Any())
                highestInstanceId = instances.Max(s => s.Id);

            var geometries = cadProduct.SupplementalGeometry;
            if (geometries.Any())
                highestSupplGeomId = geometries.Max(s => s.Id);

            // Checked before the read, so a default view is assigned at the end only if the
            // document had no imported views beforehand.
            if (!cadProduct.ImportedViews.Any())
            {
                needToCreateDefaultView = true;
            }

            // Reuses the logger set by OnReadDocument if there is one. Otherwise it creates a
            // logger with an empty debug file name, which limits output to the console and report
            // sinks.
            if (logger == null)
            {
                logger = StartLogger("", cadDocument.GetOrCreateImportExportReport(importActionId));
            }

            var preexistingParentOccurrences = GetRootAssemblyInstanceIds(cadDocument);

            logger.Log(LogLevel.Information, "calling ReadNXGeneratedJTFile, path: " + jtFilePath);
            outputArgs = ReadNXGeneratedJTFile(jtFilePath, cadDocument, importActionId, importPreferences, progressTracker);
            logger.Log(LogLevel.Information, "return value from ReadNXGeneratedJTFile:" + outputArgs.Success.ToString());
            // On a failed read none of the post-processing below runs.
            if (!outputArgs.Success)
            {
                logger.Log(LogLevel.Error, "    error message: " + outputArgs.ErrorMessage);
                return outputArgs;
            }

            if (viewIdToXYClipsMap != null)
            {
                logger.Log(LogLevel.Debug, "    Adding ViewXYClips");
                foreach (var nxViewXyClips in viewIdToXYClipsMap.Values)
                {
                    logger.Log(LogLevel.Debug, "        Locating XYClips for view: " + nxViewXyClips.viewName);
                    // Published view names are wrapped in single quotes, so the lookup name is
                    // quoted to match.
                    var cutView = cadProduct.GetViewByName("'" + nxViewXyClips.viewName + "'");
                    if (cutView != null)
                    {
                        cutView.ClipX = (float)nxViewXyClips.xClip;
                        cutView.ClipY = (float)nxViewXyClips.yClip;
                        // This ratio is used unless the preferences supply a positive one.
                        float windowXYRatio = 1.6111112f;
                        if (importPreferences.WindowXYRatio > 0)
                        {
                            windowXYRatio = (float)importPreferences.WindowXYRatio;
                        }
                        logger.Log(LogLevel.Debug, "            ViewXYClips: (" + cutView.ClipX.ToString() + ", " + cutView.ClipY.ToString() + ") for xyRatio: " + windowXYRatio.ToString());
                        cutView.WindowSize = (float)GetBestWindowSize(windowXYRatio, nxViewXyClips.xClip, nxViewXyClips.yClip);
                    }
                    else
                    {
                        logger.Log(LogLevel.Debug, "            No ViewXYClips found.");
                    }
                }
            }
            else
            {
                logger.Log(LogLevel.Debug, "    No ViewXYClips to add");
            }

            // These ids name the imported CADID and ANARKID attributes, which the map-building
            // steps below read.
            var cadIdAttrId = new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "CADID", true);
            var selmevexIdAttrId = new DynamicAttributeId(DynamicAttributeId.ImportedAttributeIdBase, "ANARKID", true);
            // Only annotations with ids above the pre-read maximum are mapped, so PMI already in
            // the document is left out.
            PopulateCadIdToPmiMap(cadDocument, cadIdAttrId, highestGdtAnnotationId);

            IEnumerable<int> cadIdsOfNewParentOccurrences = GetRootAssemblyInstanceIds(cadDocument);
            // Picks the root instance that appeared during the read and has an id above the old
            // maximum. If there is none, FirstOrDefault yields 0, and First then throws unless
            // some root instance has id 0.
            var newInstanceId = cadIdsOfNewParentOccurrences
                .Except(preexistingParentOccurrences).FirstOrDefault(id => id > highestInstanceId);
            var newInstance = cadProduct.RootAssembly.Instances.First(i => i.Id == newInstanceId);

            // Cut view processing.
            if (importPreferences.ImportCutViews)
            {
                // Cut views are added early; FixCutViews later orients their PMI, after the PMI
                // map and bindings are in place.
                AddCutViews(newInstance, cadDocument, importActionId, Path.GetDirectoryName(jtFilePath));
            }

            PopulateCadIdToInstanceMap(cadDocument, cadIdAttrId, selmevexIdAttrId, highestInstanceId);

            PopulateMissingPmiIds(cadDocument, highestPartId);

            if (importPreferences.AttributeImportScope != EScope.None)
            {
                BindNxComponentAttributeData(cadDocument, highestInstanceId, importActionId);
            }

            if (importPreferences.SupplementalGeometryImportScope != EScope.None)
            {
                PopulateCadIdToSupplGeomMap(cadDocument, cadIdAttrId, highestSupplGeomId);
                BindWireFrameGeometry(cadDocument, highestPartId);

                BindCustomNames();
            }

            if (importPreferences.PmiImportScope != EScope.None)
            {
                BuildPmiAttributes(cadDocument);
                BindViewData(cadDocument, highestPartId, importPreferences.MergeBodies);
            }

            if (importPreferences.ImportCutViews)
            {
                FixCutViews(newInstance, cadDocument);
            }

            // View order is fixed only on assemblies and parts created by this read.
            FixViewOrder(cadDocument, highestPartId, highestAssemblyId);

            logger.Log(LogLevel.Information, "RebuildOccurrenceTree . . .");
            // The occurrence tree is rebuilt before PMI associations and tessellation, so those
            // steps see the imported structure.
            cadDocument.GetProduct().RebuildOccurrenceTree();
            if ( importPreferences.PmiImportScope != EScope.None )
            {
                BuildPmiAssociations(cadDocument, importPreferences);
            }

            string s = "Applying mesh settings...";
            progressTracker.SetStatus(s);
            logger.Log(LogLevel.Information, s);
            // Runs after all binding steps and before heavy cross-section caps, which are built
            // from the new meshes.
            ApplyMeshTessellation(ref cadDocument, importPreferences);

            logger.Log(LogLevel.Information, "Finished " + s);

            if (importPreferences.HeavyWeightMeshSections)
            {
                s = "Adding heavy cross sections...";
                progressTracker.SetStatus(s);
                logger.Log(LogLevel.Information, s);
                ICapTool capTool = new CapTool(false, false);
                capTool.AddHeavyWeightViewCaps(cadDocument, importPreferences.CrossSectionCapColor, importPreferences.UsePartOccurrenceColor, importPreferences.CompressClippingPlaneCaps, progressTracker);

                logger.Log(LogLevel.Information, "Finished " + s);
            }

            // Runs last, so the default view is chosen from the views produced by the steps above.
            if (needToCreateDefaultView)
            {
                cadProduct.AutoAssignDefaultView();
            }

            return outputArgs;
        }

        /// <summary>
        /// Returns the window size that fits both clip extents for the given aspect ratio. Example:
        /// ratio 2, xClip 10, yClip 4 gives max(5, 4) = 5. Ratio 0.5 with the same clips gives
        /// max(10, 2) = 10.
        /// </summary>
        private static double GetBestWindowSize(double windowXyRatio, double xClip, double yClip)
        {
            if (windowXyRatio < 1.0)
            {
                var yClipAdjusted = yClip*windowXyRatio;
                return Math.Max(xClip, yClipAdjusted);
            }
            else
            {
                return Math.Max(xClip / windowXyRatio, yClip);
            }
        }

        /// <summary>
        /// Reorders each component's views by removing them all and re-adding deep copies sorted
        /// with NXViewNameComparer. Views are keyed by published name, so two views with the same
        /// name make ToDictionary throw.
        /// </summary>
        private static void FixViewOrder(IEnumerable<ICadDagComponent> cadDagComponents, ICadDocument cadDocument)
        {
            foreach (var component in cadDagComponents)
            {
                if (component.ViewCount > 0)
                {
                    var viewIdsByName = component.Views.ToDictionary(v => v.PublishedName);

                    // The views are copied to an array first, so removing them does not change the
                    // collection being enumerated.
                    foreach (var cadView in component.Views.ToArray())
                    {
                        component.RemoveView(cadView);
                    }

                    foreach (var viewName in viewIdsByName.Keys.OrderBy(v => v, new NXViewNameComparer()))
                    {
                        // The copy is made from the removed view object, so the re-added view is a
                        // new object in the document.
                        var view = viewIdsByName[viewName].DeepCopy(cadDocument);
                        component.AddView(view);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the view reordering to assemblies and then parts whose ids exceed the pre-read
        /// maxima. Both filters are lazy and are evaluated only when the static overload enumerates
        /// them.
        /// </summary>
        private void FixViewOrder(ICadDocument cadDocument, int highestPartId, int highestAssemblyId)
        {
            using (logger.BeginScope("FixViewOrder"))
            {
                var importedParts = cadDocument.GetProduct().Parts.Where(p => p.Id > highestPartId);
                var importedAssemblies = cadDocument.GetProduct().Assemblies.Where(a => a.Id > highestAssemblyId);

                logger.Log(LogLevel.Debug, "Assemblies . . .");
                FixViewOrder(importedAssemblies, cadDocument);
                logger.Log(LogLevel.Debug, "Parts . . .");
                FixViewOrder(importedParts, cadDocument);
            }
        }

        /// <summary>
        /// For each recorded cut view found under the instance's assembly, this reorients every
        /// annotation mapped from the view's PMI ids. It then tells each occurrence's matching GDT
        /// node to update only its coordinate frame, and adjusts the view's camera to the product
        /// bounds. It does nothing when no cut views were recorded.
        /// </summary>
        private void FixCutViews(ICadInstance instance, ICadDocument cadDocument)
        {
            if (viewIdToCutViewsMap == null || viewIdToCutViewsMap.Count == 0)
            {
                return;
            }

            logger.Log(LogLevel.Debug, " inside cutViews with " + viewIdToCutViewsMap.Count.ToString() + " cut views to be considered");

            // The product bounding box is read once and shared by every camera adjustment below.
            var boundingBox = cadDocument.GetProduct().BoundingBox;

            foreach (var viewEntry in viewIdToCutViewsMap)
            {
                var viewInfo = viewEntry.Value;
                // SingleOrDefault yields null when no view matches and throws if more than one
                // view has the quoted name.
                var cutView =
                    instance
                        .ReferencedAssembly
                        .Views
                        .SingleOrDefault(v => v.PublishedName == "'" + viewInfo.viewName + "'");

                if (cutView != null)
                {
                    foreach (var pmiId in viewInfo.pmiIds)
                    {
                        foreach (var gdtAnnotation in cadIdToPmiMap[pmiId])
                        {
                            JtViewUtil.OrientGdtForView(gdtAnnotation, cutView);

                            var occurrences = gdtAnnotation.OwnerComponent.Occurrences;
                            foreach (var cadComponentOccurrence in occurrences)
                            {
                                var gdtNode = cadComponentOccurrence.GdtNodes.FirstOrDefault(g => g.Gdt == gdtAnnotation);
                                if (gdtNode != null)
                                {
                                    List<int> ids = new List<int>();
                                    ids.Add(gdtNode.Id);
                                    gdtNode.OwnerCadDoc.DocModifyNotification(gdtNode,
                                        new DocUpdateArgs(null, ids, DocUpdateType.UpdateCoordframeOnly));
                                }
                            }

                        }
                    }

                    cutView.AdjustCameraToAvoidClipping(boundingBox);
                }
            }
        }

        /// <summary>
        /// Debug file logging is turned on only by the presence of a file at the debugFileSignal
        /// path.
        /// </summary>
        private bool ShouldWriteToDebugFile()
        {
            return File.Exists(debugFileSignal);
        }

        /// <summary>
        /// Console and report sinks log at Information level. The Debug-level file sink is added
        /// only when the signal file exists and a non-empty file name is given.
        /// </summary>
        private IDisposableLogger StartLogger(string debugFileName, ImportExportReport report)
        {
            var builder = new TranslationLoggerBuilder()
                .Console(level: LogLevel.Information)
                .Report(level: LogLevel.Information, report);

            if (ShouldWriteToDebugFile() && !String.IsNullOrEmpty(debugFileName))
            {
                builder = builder.File(level: LogLevel.Debug, debugFileName, true);
            }

            return builder.Build();
        }

        /// <summary>
        /// Entry point for reading a document. It resets the deletion flag, copies preferences when
        /// they are of the advanced type, and opens a logger that the using declaration disposes
        /// when the method returns. It checks prerequisites and then reads, holding a named mutex
        /// unless the performance environment variable is set.
        /// </summary>
        protected override IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences,
                                                              ProgressTracker progressTracker)
        {
            needToDeleteSupplementalGeometryAfterCompositePMIsAreCreated = false;
            NXAdvancedFileFormatImportPreferences preferences = importPreferences as NXAdvancedFileFormatImportPreferences;
            if (preferences != null)
            {
                CopyFromPreferencesToOptions(ref preferences, ref nxAdvancedImportOptions);
            }

            processDebugFileName = GetProcessDebugFileName(fileName);

            var report = cadDocument.GetOrCreateImportExportReport(importActionId);

            using var debugLogger = StartLogger(processDebugFileName, report);
            logger = debugLogger;

            IOutputArgs outputArgs = CheckPreRequisites();
            if (!outputArgs.Success)
            {
                return outputArgs;
            }
            // Success is reset so that any return before the read, such as a mutex timeout,
            // reports failure.
            outputArgs.Success = false;

            // This user environment variable is used during performance profiling to
            // avoid single-instance check.
            if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("AKPERF")))
            {
                // A named mutex is shared across processes, so a second reader anywhere on the
                // machine waits up to three seconds and then gives up.
                using (Mutex mutex = new Mutex(false, "Selmevex NXOpen Application"))
                {
                    try
                    {
                        if (!mutex.WaitOne(TimeSpan.FromSeconds(3), false))
                        {
                            outputArgs.ErrorMessage = "Advanced Format instance already running. Could not obtain license.";
                            return outputArgs;
                        }
                    }
                    catch (AbandonedMutexException)
                    {
                    }

                    // The mutex is released in finally, so a failing read cannot leave it held. An
                    // AbandonedMutexException means this thread still acquired the mutex, so
                    // execution continues to this read.
                    try
                    {
                        outputArgs = ReadNXDocument(fileName, ref cadDocument, importActionId, importPreferences, progressTracker);
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            else
            {
                outputArgs = ReadNXDocument(fileName, ref cadDocument, importActionId, importPreferences, progressTracker);
            }

            return outputArgs;
        }

        /// <summary>
        /// Removes every space character, one at a time, until none is left; for example, "a b c"
        /// becomes "abc". Other whitespace such as tabs is kept.
        /// </summary>
        public string StripBlanksFromName(string name)
        {
            while (name.Contains(" "))
            {
                int i = name.IndexOf(' ');
                var before = name.Substring(0, i);
                var after = name.Substring(i + 1);
                name = before + after;
            }

            return name;
        }

        /// <summary>
        /// Builds a per-process debug log name in a fixed temporary folder from the process id and
        /// the input file's base name. It inserts numDuplicateFilenames when that count is
        /// positive. If the name is taken, it adds a counter starting at 1 until no file exists
        /// with that name, then removes blanks.
        /// </summary>
        private string GetProcessDebugFileName(string fileName)
        {
            var debugFileName = @"C:\temp\debug_NXImport_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) + "_" +
                                Path.GetFileNameWithoutExtension(fileName) + ".txt";
            if (numDuplicateFilenames > 0)
            {
                debugFileName = @"C:\temp\debug_NXImport_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) +
                                "_" + numDuplicateFilenames.ToString(CultureInfo.InvariantCulture) + "_" +
                                Path.GetFileNameWithoutExtension(fileName) + ".txt";
            }

            if (File.Exists(debugFileName))
            {
                numDuplicateDebugFiles = 0;
                while (File.Exists(debugFileName))
                {
                    ++numDuplicateDebugFiles;
                    debugFileName = @"C:\temp\debug_NXImport_" + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture) +
                                "_" + numDuplicateFilenames.ToString(CultureInfo.InvariantCulture) + "_" +
                                numDuplicateDebugFiles.ToString(CultureInfo.InvariantCulture) + "_" +
                                Path.GetFileNameWithoutExtension(fileName) + ".txt";
                }
            }

            debugFileName = StripBlanksFromName(debugFileName);
            return debugFileName;
        }
    }
}
