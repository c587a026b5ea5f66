/*
 * Turns translated NX PMI data into the CAD document's GD&T model, and runs the checks and process
 * start-up that an NX translation needs. BuildPmiAssociations first calls
 * HandleCompositePMIGeometryAsAssociations, which uses BuildCompositeAnnotation to merge grouped
 * annotations and supplemental geometry into one composite annotation each. It then attaches
 * association targets, chosen per entity type by GetAssociationTargets, to every annotation found
 * for a PMI id. The methods share the per-file maps (cadIdToPmiMap,
 * cadIdToSupplementalGeometryMap, viewIdToCutViewsMap and others), which
 * ClearAllLocallyAllocatedDataBeforeTranslatingNewNXFile resets before each TranslateNXFile run.
 * AddCutViews reads the same maps to build section views and adds cut bodies loaded from Parasolid
 * files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;

using Microsoft.Extensions.Logging;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Component.Cad.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;



namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
    {
        /// <summary>
        /// Replaces the given PMI annotations and supplemental geometry with one new annotation on
        /// a single component. It appends their primitives and bounding boxes, deletes the
        /// originals, and moves their view visibility onto the composite. Views are matched only
        /// among containingComp's views. A view is recorded when it showed at least one of the
        /// merged pieces, and the composite's own fingerprint is added to each recorded view at the
        /// end.
        /// </summary>
        private ICadGdtAnnotation BuildCompositeAnnotation(ICadDocument cadDoc, List<ICadGdtAnnotation> pmiAnnotations, List<ICadSupplementalGeometry> supplementalGeoms, string compositeName, uint nxComponentId)
        {
            // The scope text carries the list sizes, so later log lines can be read against how
            // many pieces went into this composite.
            using (logger.BeginScope("BuildCompositeAnnotation for " + compositeName + " with " + pmiAnnotations.Count + " annotations and " + supplementalGeoms.Count + " supplementalGeoms"))
            {
                // Stays null only until CreateCadGdtAnnotation below; every path that returns sets
                // it.
                ICadGdtAnnotation compositeAnnotation = null;

                // Default instance part of the GD&T id, used when there are no PMI annotations to
                // parse it from. InvariantCulture keeps the digits free of culture formatting.
                string a_AllegedInstanceIdOfTopLevelPartInJt = nxComponentId.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // 101 is magic constant for GDT's
                string a_AllegedComponentIdInsideJt = 101.ToString(System.Globalization.CultureInfo.InvariantCulture);

                // The owner is taken from the first PMI annotation, else from the first
                // supplemental geometry, else from the product's root export component. That
                // component receives the composite and supplies the views searched below.
                ICadDagComponent containingComp = (pmiAnnotations.Count > 0) ? pmiAnnotations[0].OwnerComponent :
                                                  (supplementalGeoms.Count > 0) ? supplementalGeoms[0].OwnerComponent : cadDoc.GetProduct().RootComponentForExport;

                // With at least one PMI annotation, both id parts are overwritten from the first
                // annotation's SourceCadId. If that id has fewer than two commas, IndexOf returns
                // -1 and Substring gets a negative length and throws.
                if (pmiAnnotations.Count > 0)
                {
                    // a valid GD&T ID (which corresponds to the TCObjectID that JT GD&T Tools API wants) is [nxInstanceIdNum,nxKeyNum,pid]=, where the [] and = are required to be there
                    // So smallest string would be [1,1,2]=, which is 10 characters. We assume about that much is required (except we extend instance ID out to front nxAssemblyInstanceNumStr characters)
                    int firstComma = pmiAnnotations[0].SourceCadId.IndexOf(',', 0);
                    // Finds the comma that ends the component field by searching from just past
                    // the first comma.
                    int secondComma = pmiAnnotations[0].SourceCadId.IndexOf(',', firstComma + 1);
                    // Takes the text strictly between the two commas. For "=[1,1,2]=", firstComma
                    // is 3 and secondComma is 5, so Substring(4, 1) gives "1".
                    a_AllegedComponentIdInsideJt = pmiAnnotations[0].SourceCadId.Substring(firstComma + 1, secondComma - firstComma - 1);
                    // Substring's second argument is a length, not an end index, so this takes
                    // firstComma - 2 characters starting at index 2. With an id like "=[1,1,2]=" the
                    // comma sits at index 3, giving "1".
                    a_AllegedInstanceIdOfTopLevelPartInJt = pmiAnnotations[0].SourceCadId.Substring(2, firstComma - 2);
                }

                // Both parts come from the composite name. The instance string is appended
                // directly after the entity id, with no separator.
                uint nxGDTEntityId = getNXEntityIdFromCompositeAnnotationName(compositeName);
                string nxInstanceNumStr = getInstanceStringFromCompositeAnnotationName(compositeName);

                // required format, namely ("=[0,3234,7](pid);60(type)]=") doesn't allow for more complex GD&T ID's like:
                //        "=[0,11u, instance < 23; id=23; occid = V5_ROOTPART_9#ASSEMBLY10[#6 : 0 : null], 12 : 0, 3234, 7](pid);60(type)]=")

                string gdtId = "=[" + a_AllegedInstanceIdOfTopLevelPartInJt + "," + a_AllegedComponentIdInsideJt + "," + nxGDTEntityId.ToString() + nxInstanceNumStr + "(pid);60(type)]=";
                // Worked example: instance "1", component "1", entity id 2345 and an empty
                // instance string give "=[1,1,2345(pid);60(type)]=".
                logger.LogDebug("created NEW gdtId: " + gdtId + " for composite: " + compositeName);
                // Created on the component that owns the first merged piece, so it lands beside
                // the annotations it replaces.
                compositeAnnotation = containingComp.CreateCadGdtAnnotation(gdtId, GdtType.GdtNormal);
                compositeAnnotation.Name = compositeName;
                // Name and published name are both set to the composite name.
                // HandleCompositePMIGeometryAsAssociations later reads Name back to recover the
                // entity id.
                compositeAnnotation.PublishedName = compositeName;

                // Views are collected without duplicates through the Contains checks below, so
                // each view gets the composite fingerprint once.
                List<INamedView> viewsContainingComposite = new List<INamedView>();

                // Appends go into this primitive set. Bounding boxes are grown through
                // compositeAnnotation.VisualRepresentation.GetBBox().
                Primitives compositePrimitives = compositeAnnotation.VisualRepresentation;

                if (pmiAnnotations.Count > 0)
                {
                    // For each annotation, its geometry is copied, its temporary fingerprint is
                    // taken out of every matching view, and the annotation is then removed from
                    // the component.
                    foreach (ICadGdtAnnotation pmiAnnotation in pmiAnnotations)
                    {
                        compositePrimitives.AppendPrimitives(pmiAnnotation.VisualRepresentation);
                        compositeAnnotation.VisualRepresentation.GetBBox().Add(pmiAnnotation.VisualRepresentation.GetBBox());

                        // The annotation's SourceCadId is the key for finding its temporary
                        // fingerprint in views.
                        string nxPMITemporaryGDTFingerprint = pmiAnnotation.SourceCadId;
                        foreach (INamedView view in containingComp.Views)
                        {
                            // ToArray takes a snapshot, so RemoveEntityToShow below can change
                            // EntitiesToShow while this loop still runs.
                            TemporaryGdtFingerprint[] fingerprints = view.EntitiesToShow.OfType<TemporaryGdtFingerprint>().ToArray();
                            foreach (TemporaryGdtFingerprint fingerprint in fingerprints)
                            {
                                if (fingerprint.GdtId.Equals(nxPMITemporaryGDTFingerprint))
                                {
                                    if (!viewsContainingComposite.Contains(view))
                                    {
                                        viewsContainingComposite.Add(view);
                                    }
                                    // The piece stops being shown on its own. Visibility returns
                                    // through the composite fingerprint added after all pieces are
                                    // merged.
                                    view.RemoveEntityToShow(fingerprint);
                                    // A check only: a failed removal is logged and merging carries
                                    // on.
                                    if (view.EntitiesToShow.Contains(fingerprint))
                                    {
                                        logger.LogWarning("Failed to remove " + fingerprint + " from view " + view.Name);
                                    }
                                }
                            }
                        }
                        // Removed after its primitives were copied and its fingerprints collected,
                        // because both steps read from it.
                        containingComp.RemoveGdt(pmiAnnotation);


                        // debugging assert
                        if (cadDoc.GetProduct().GdtAnnotationsNotDeleted.Contains(pmiAnnotation))
                        {
                            // Only logs. The composite is still built when the product still lists
                            // the annotation as not deleted.
                            logger.LogWarning("Failed to delete annotation " + pmiAnnotation.Id);
                        }
                    }
                }

                // Same steps as the PMI loop, but supplemental geometry is matched on
                // SupplementalGeometryId and its temporary fingerprint type.
                if (supplementalGeoms.Count > 0)
                {
                    foreach (ICadSupplementalGeometry supplGeom in supplementalGeoms)
                    {
                        // Supplemental geometry is added after all PMI pieces, so its primitives
                        // follow theirs in the composite.
                        compositePrimitives.AppendPrimitives(supplGeom.VisualRepresentation);
                        compositeAnnotation.VisualRepresentation.GetBBox().Add(supplGeom.VisualRepresentation.GetBBox());

                        // SourceCadId of the geometry is compared with the fingerprint's
                        // SupplementalGeometryId.
                        string nxSupplementalGeometryTemporaryFingerprint = supplGeom.SourceCadId;
                        foreach (INamedView view in containingComp.Views)
                        {
                            // Snapshot for the same reason as in the PMI loop: fingerprints are
                            // removed while iterating.
                            TemporarySupplementalGeometryFingerprint[] fingerprints = view.EntitiesToShow.OfType<TemporarySupplementalGeometryFingerprint>().ToArray();
                            foreach (TemporarySupplementalGeometryFingerprint fingerprint in fingerprints)
                            {
                                if (fingerprint.SupplementalGeometryId.Equals(nxSupplementalGeometryTemporaryFingerprint))
                                {
                                    if (!viewsContainingComposite.Contains(view))
                                    {
                                        viewsContainingComposite.Add(view);
                                    }
                                    view.RemoveEntityToShow(fingerprint);
                                    if (view.EntitiesToShow.Contains(fingerprint))
                                    {
                                        logger.LogWarning("Failed to remove " + fingerprint + " from view " + view.Name);
                                    }
                                }
                            }
                        }
                        // Removed after its geometry is copied and its fingerprints collected.
                        containingComp.RemoveSupplementalGeometry(supplGeom);

                        // debugging assert
                        if (cadDoc.GetProduct().SupplementalGeometryNotDeleted.Contains(supplGeom))
                        {
                            // Logged only; processing continues.
                            logger.LogWarning("Failed to delete supplementalGeom " + supplGeom.Id);
                        }
                    }
                }

                // The composite goes onto the component after all originals are removed from it.
                containingComp.AddGdt(compositeAnnotation);
                // Logs how many primitive groups the appends produced.
                logger.LogDebug("After append, composite has " + compositeAnnotation.VisualRepresentation.PrimitiveGroupCount + " primitive groups");

                // Logs the requested gdtId next to the SourceCadId the created annotation reports.
                logger.LogDebug("Just created a compositeAnnotation with GdtId: " + gdtId + " =?= " + compositeAnnotation.SourceCadId + " compositeId: " + compositeAnnotation.Id);

                // Logs the view count, which is zero when none of the merged pieces were shown in
                // any view of containingComp.
                logger.LogDebug("composite (" + compositeName + " = " + compositeAnnotation.Id + ") is visible in " + viewsContainingComposite.Count + " views and has temporaryFingerprint: " + compositeAnnotation.TemporaryFingerprint + "\n");
                // Gives the composite the same visibility the merged pieces had: it shows in each
                // view that showed any of them.
                foreach (INamedView view in viewsContainingComposite)
                {
                    // Uses the composite's own temporary fingerprint, read after AddGdt.
                    view.AddEntityToShow(compositeAnnotation.TemporaryFingerprint);
                }
                // Returned so the caller can register it under its entity id.
                return compositeAnnotation;
            }
        }

        /// <summary>
        /// Builds one composite annotation per entry of componentIdToAnnotationNameToCompositeMap
        /// and registers each in cadIdToPmiMap, so the association pass that follows can find it by
        /// id. It then removes all remaining supplemental geometry when the flag asks for that, and
        /// rebuilds the occurrence tree.
        /// </summary>
        private void HandleCompositePMIGeometryAsAssociations(ICadDocument cadDocument)
        {
            using var debugScope = logger.BeginScope("HandleCompositePMIGeometryAsAssociations");

            int numComposites = 0;

            // build up the composites
            foreach (var kvp in componentIdToAnnotationNameToCompositeMap)
            {
                // The NX component id is passed on as the default instance part of the composite's
                // GD&T id.
                uint nxComponentId = kvp.Key;

                foreach (var kvp2 in kvp.Value)
                {
                    string compositeName = kvp2.Key;
                    CompositePMI compositePMI = kvp2.Value;
                    // Counts every composite attempted, for the summary log at the end.
                    numComposites++;
                    using var debugScope2 = logger.BeginScope("Composite Name: " + compositeName);
                    // Copies noteIds and curveIds into lists before the lookups.
                    List<uint> pmiList = new List<uint>(compositePMI.noteIds);
                    List<uint> supplementalGeomList = new List<uint>(compositePMI.curveIds);
                    logger.LogDebug("Collecting annotations: pmiList has " + pmiList.Count + " entries, supplList has " + supplementalGeomList.Count + " entries");
                    // lookup annotation and add to collection of annotations
                    List<ICadGdtAnnotation> pmiAnnotations = new List<ICadGdtAnnotation>();
                    // Each id can map to several annotations, and AddRange collects all of them.
                    // For example, two ids with three and one annotations give four pieces.
                    foreach (uint id in pmiList)
                    {
                        pmiAnnotations.AddRange(cadIdToPmiMap[id]);
                    }

                    // lookup supplemental geometry and add to collection of supplemental geometry
                    List<ICadSupplementalGeometry> supplementalGeomAnnotations = new List<ICadSupplementalGeometry>();
                    foreach (uint id in supplementalGeomList)
                    {
                        // Same gathering for supplemental geometry, from its own map.
                        supplementalGeomAnnotations.AddRange(cadIdToSupplementalGeometryMap[id]);
                    }

                    ICadGdtAnnotation newCompositeAnnotation = BuildCompositeAnnotation(cadDocument, pmiAnnotations, supplementalGeomAnnotations, compositeName, nxComponentId);
                    // The entity id is recovered from the composite's Name, which
                    // BuildCompositeAnnotation set to compositeName.
                    uint nxCompositeEntityId = getNXEntityIdFromCompositeAnnotationName(newCompositeAnnotation.Name);

                    // The key is what lets BuildPmiAssociations find the composite when an
                    // association names it by pmiId.
                    cadIdToPmiMap.Add(nxCompositeEntityId, newCompositeAnnotation);          // compositeId -> compositeAnnotation<ICadGdtAnnotation>
                }
            }

            // Runs at most once: the flag is cleared at the end, and both import scopes are set to
            // None.
            if (needToDeleteSupplementalGeometryAfterCompositePMIsAreCreated)
            {
                ICadProduct product = cadDocument.GetProduct();
                // Covers all supplemental geometry still left on the product, not only what went
                // into composites.
                foreach (ICadSupplementalGeometry geom in product.SupplementalGeometry.ToList())        // .ToList() makes a copy of the collection so we modify while iterating
                {
                    // An owner that no longer exists makes ComponentById return null, and that
                    // geometry is skipped.
                    product.ComponentById(geom.OwnerComponentId)?.RemoveSupplementalGeometry(geom);     // component may have been deleted as redundant or unused instance
                }
                // Both preference objects are set to None so they agree that no supplemental
                // geometry was kept.
                nxAdvImportPrefs.SupplementalGeometryImportScope = EScope.None;
                nxAdvancedImportOptions.SupplementalGeometryImportScope = EScope.None;
                needToDeleteSupplementalGeometryAfterCompositePMIsAreCreated = false;
            }

            // Runs after all components have been changed by the composites and removals above.
            cadDocument.GetProduct().RebuildOccurrenceTree();

            logger.LogDebug("numComposites: " + numComposites);
        }


        /// <summary>
        /// Picks the target lookup by the associated entity's type. Part and Component share one
        /// lookup. GDT, GDTLeader, GDTGroup, File and View all go to the supplemental lookup with
        /// the first entry of the parent crumb path. AnnotationParent links GD&amp;T to GD&amp;T.
        /// Any other type gets an empty array, so no association is made.
        /// </summary>
        private IEnumerable<CoreEntityId> GetAssociationTargets(NXAssociatedEntityInfo entityInfo, ICadDocument cadDocument, ICadKernel kernel,
                                                                NXAdvancedFileFormatImportPreferences importPreferences)
        {
            switch (entityInfo.associatedEntityType)
            {
                case NXEntityType.Face:
                    return FaceAssociationTargets(entityInfo, cadDocument);

                case NXEntityType.Edge:
                    // Only the edge lookup is given the kernel.
                    return EdgeAssociationTargets(entityInfo, cadDocument, kernel);
                
                case NXEntityType.Part:
                case NXEntityType.Component:
                    // The MergeBodies preference is passed through to the body or component
                    // lookup.
                    return BodyOrComponentAssociationTargets(cadDocument, entityInfo.parentCrumbPath.Path, entityInfo, importPreferences.MergeBodies);

                case NXEntityType.GDT:
                case NXEntityType.GDTLeader:
                case NXEntityType.GDTGroup:
                case NXEntityType.File:
                case NXEntityType.View:
                    // Only the first element of the parent crumb path is used here.
                    return SupplementalGeometryAssociationTargets(entityInfo.parentCrumbPath.Path[0], entityInfo);
                
                case NXEntityType.AnnotationParent:
                    return GdtToGdtAssociationTargets(entityInfo);
                
                default:
                    return new CoreEntityId[0];
            }
        }

        /// <summary>
        /// Composites are built before the association loop, so their ids are already in
        /// cadIdToPmiMap when associations refer to them. Each target found for an association is
        /// added to every annotation stored under its pmiId. For example, two targets and three
        /// annotations give six AddGdtAssociation calls.
        /// </summary>
        private void BuildPmiAssociations(ICadDocument cadDocument, NXAdvancedFileFormatImportPreferences importPreferences)
        {
            using var scope = logger.BeginScope(nameof(BuildPmiAssociations));

            // Returns before getting the kernel only when there are neither associations nor
            // composites.
            if (allAssociations == null)
            {
                if (componentIdToAnnotationNameToCompositeMap == null || componentIdToAnnotationNameToCompositeMap.Count == 0)
                {
                    return;
                }
            }

            // Obtained once here and shared by every edge lookup in the loop.
            ICadKernel kernel = Toolkits.Kernel.GetSingletonCadKernelCreateIfNeeded();

            // Runs even when there are no associations, so composites are still built. The check
            // below then returns.
            HandleCompositePMIGeometryAsAssociations(cadDocument);
            if (allAssociations == null)
            {
                return;
            }
            
            logger.LogDebug("allAssociations has " + allAssociations.Count + " entries");

            foreach (NXAssociatedEntityInfo entityInfo in allAssociations)
            {
                uint nxPMIId = entityInfo.pmiId;        // if nxPMIId appears in in a composite PMI, then this assoc is somewhat redundant. But still we may have composite faces to associate.
                // An id with no annotations is logged and skipped, so one missing PMI does not
                // stop the other associations.
                if (!cadIdToPmiMap.TryGetValue(nxPMIId, out ICollection<ICadGdtAnnotation> pmiAnnotations))
                {
                    logger.LogWarning("Unable to find PMI " + nxPMIId + " in cadIdToPMIMap -- must not have been translated");
                    continue;
                }

                // The targets are enumerated once per association. The inner loop applies each
                // target to all annotations of that id.
                foreach (CoreEntityId assocationTarget in GetAssociationTargets(entityInfo, cadDocument, kernel, importPreferences))
                {
                    foreach (ICadGdtAnnotation gdt in pmiAnnotations)
                    {
                        gdt.AddGdtAssociation(assocationTarget);
                        logger.LogDebug($"Associated gdt {gdt.Name} with original ID {entityInfo.pmiId} to {assocationTarget} with ID {entityInfo.associatedEntityId}");
                    }
                }
            }

            // The null-conditional call shuts the kernel down only when one was obtained.
            kernel?.KernelShutdown(inStartSession: true);
        }

        #region Top Level Translation
        // Do some prerequisite validations here.
        private IOutputArgs CheckPreRequisites()
        {
            // Starts out as a failure. Each check below fills ErrorMessage and returns at its
            // first failure, so only one message is reported.
            IOutputArgs outputArgs = new CoreOutputArgs { Success = false };
            // Check order: product read license, NX read license, NX base directory, then whether
            // the translator executable is blocked.
            if (ReadLicensed == false)
            {
                outputArgs.ErrorMessage = "Required license to read " + GetPopularName() + " files could not be obtained";
                return outputArgs;
            }
            // make sure we know where NX is installed
            if (!FormatHelpers.IsNXReadLicensed())
            {
                outputArgs.ErrorMessage = "Could not locate the NXOpen application to translate NX files. Please contact Selmevex sales to license this component.";
                return outputArgs;
            }
            // When nxBaseDirectory is null or empty, the directory checks are skipped and the
            // base directory is reported as invalid.
            bool configuredMissing = string.IsNullOrEmpty(nxBaseDirectory);
            // Either a UGII or an NXBIN subfolder is enough to accept the directory.
            bool foundUgii = !configuredMissing && System.IO.Directory.Exists(System.IO.Path.Combine(nxBaseDirectory, "UGII"));
            bool foundNXBin = !configuredMissing && System.IO.Directory.Exists(System.IO.Path.Combine(nxBaseDirectory, "NXBIN"));
            if (configuredMissing || (!foundUgii && !foundNXBin))
            {
                outputArgs.ErrorMessage = "Invalid NX base directory.";
                return outputArgs;
            }
            // The executable path is built by plain string concatenation, so
            // nxTranslatorExeLocation must already end with a directory separator.
            if (CoreFileUtility.IsFileBlocked(FormatHelpers.nxTranslatorExeLocation + "CoreNXOpenTranslator.exe"))
            {
                outputArgs.ErrorMessage =
                    "\r\nNX Advanced MBD Adapter file is blocked.\r\nPlease consult with an administrator for help with unblocking the file from its Properties menu. More information may be available in the relevant Installation Guide.";
                return outputArgs;
            }
            // all is well!
            outputArgs.Success = true;
            // Success is set only after every check has passed.
            return outputArgs;
        }
        
        /// <summary>
        /// The four lookup maps are emptied in place and every other per-file structure is set to
        /// null. Later code depends on those nulls. BuildPmiAssociations returns early on a null
        /// allAssociations, and AddCutViews returns on a null viewIdToCutViewsMap.
        /// </summary>
        private void ClearAllLocallyAllocatedDataBeforeTranslatingNewNXFile()
        {
            componentToViewsMap.Clear();
            cadIdToInstancesMap.Clear();
            cadIdToPmiMap.Clear();
            cadIdToSupplementalGeometryMap.Clear();

            // These are set to null rather than cleared, so they count as absent until the new
            // translation fills them.
            entityIdToOriginalName = null;
            nonGeometricCadIds = null;
            allAssociations = null;
            pmiAttributesMap = null;
            componentAttributesMap = null;
            componentToPartListsMap = null;
            cadIdToCustomNameMap = null;
            componentIdToWireFrameGeometryMap = null;
            viewIdToCutViewsMap = null;
            viewIdToXYClipsMap = null;
            componentIdToMissingPmiIdsMap = null;
            componentIdToAnnotationNameToCompositeMap = null;
            componentIdToViewNameToGlobalViewNameMap = null;
        }
        
        /// <summary>
        /// Resets per-file state, then starts the remote service and NXOpen. A failure in either
        /// step returns at once. A missing JT file marks failure but still allows the assembly load
        /// message to be added.
        /// </summary>
        private IOutputArgs TranslateNXFile(String fileName, String jtSubFolderPath, String jtFilePath)
        {
            ClearAllLocallyAllocatedDataBeforeTranslatingNewNXFile();

            IOutputArgs outputArgs = new CoreOutputArgs { Success = true };
            if (StartRemoteTranslationService() == false)
            {
                outputArgs.ErrorMessage = "Could not start remote translation service.";
                outputArgs.Success = false;
                return outputArgs;
            }

            // Only the Success flag of the start result is used. Its own message is replaced with
            // a generic one.
            if (StartNXOpenApplication(fileName, jtSubFolderPath).Success == false)
            {
                outputArgs.ErrorMessage = "An exception occurred while starting NXOpen translator.";
                outputArgs.Success = false;
                return outputArgs;
            }

            // If the process is completed and the jt file doesn't exist, that means there was some error in NX which caused it to abort.
            if (System.IO.File.Exists(jtFilePath) == false)
            {
                // Failure is recorded here without returning, so the assembly load message below
                // can still be appended.
                logger.LogError("No jt file produced after NXOpenApplication has completed");
                outputArgs.ErrorMessage = "An error occurred when importing the NX file.";
                outputArgs.Success = false;
            }

            if (!string.IsNullOrEmpty(assemblyLoadErrorMessage))
            {
                // When both messages exist they are joined by a blank line, as in "An error
                // occurred when importing the NX file.\n\n" followed by the load message. This
                // message is set even when Success is still true.
                outputArgs.ErrorMessage = string.IsNullOrEmpty(outputArgs.ErrorMessage) ? assemblyLoadErrorMessage : $"{outputArgs.ErrorMessage}\n\n{assemblyLoadErrorMessage}";
            }
            return outputArgs;
        }
        
        /// <summary>
        /// Closing can throw. Abort then ends the host without a graceful shutdown, so the
        /// exception does not escape cleanup.
        /// </summary>
        private void CleanUpTranslationService()
        {
            // close down the Service host

            try
            {
                host?.Close();
            }
            catch (Exception)
            {
                host?.Abort();
            }
        }
        #endregion

        // This function adds cut section views to all subassembly views present.
        private void AddCutViews(ICadInstance instance, ICadDocument cadDocument, Int32 importActionId, string psFilePath)
        {
            // A null map means this file produced no cut views, which the clear step above allows.
            if (viewIdToCutViewsMap == null)
            {
                return;
            }

            ICadAssembly rootAssy = cadDocument.GetProduct().RootAssembly;
            ICadInstance rootInstance = instance;
            ICadAssembly subAssy = rootInstance.ReferencedAssembly;
            // The path root assembly, then instance, then subassembly picks out which occurrence
            // the PMI fingerprints below refer to.
            CadDocBreadCrumbPath breadCrumbPath = new CadDocBreadCrumbPath();
            breadCrumbPath.AddId(rootAssy.Id);
            breadCrumbPath.AddId(rootInstance.Id);
            breadCrumbPath.AddId(subAssy.Id);
            
            foreach (var current_element in viewIdToCutViewsMap)
            {
                uint cadId = current_element.Key;
                NXCutViewInfo viewData = current_element.Value;
                // The view name is wrapped in single quotes, so "Section1" becomes "'Section1'".
                // The view is created against subAssy.
                INamedView cutView = cadDocument.GetProduct().CreateNamedView("'" + viewData.viewName + "'",
                                                                              RenderMode.Solid, 
                                                                              importActionId,
                                                                              subAssy);

                // The up vector comes from the orientation's Y rotation. The view direction comes
                // from its Z rotation with the sign reversed.
                cutView.UpVector = new Vector3d(viewData.orientation.GetYRotation().X, viewData.orientation.GetYRotation().Y,viewData.orientation.GetYRotation().Z);

                Vector3d viewDirection = viewData.orientation.GetZRotation();
                
                cutView.ViewDirection = new Vector3d(-viewDirection.X, -viewDirection.Y, -viewDirection.Z);

                cutView.Projection = EViewProjectionMode.Orthogonal;

                // Set position of the cut view with respect to part.
                Vector3d pos = viewData.origin;
                Matrix4x4 rotMat = new Matrix4x4();
                // Only the X and Y rotations are passed. The transformed origin is then negated by
                // ScaleInPlace(-1).
                rotMat.SetRotations(viewData.orientation.GetXRotation(), viewData.orientation.GetYRotation());
                Vector3d transformedPos = rotMat.TransformPosition(pos).ScaleInPlace(-1 /* units */);
                // Set before Position because Position is computed from it.
                cutView.TargetDistance = 10f;

                // set the focus to the middle of the cube/volume and position the camera far away from that focus point.
                cutView.Position = transformedPos.ScaleAndAdd(cutView.ViewDirection, -cutView.TargetDistance);
                // The window size is narrowed to float from the stored value.
                cutView.WindowSize = (float) viewData.windowSize;

                // Associate views with the component.
                subAssy?.AddView(cutView);

                // Now associate view with corresponding pmi's
                var pmis = viewIdToCutViewsMap[cadId].pmiIds;
                foreach (var pmiId in pmis)
                {
                    foreach (var pmiAnn in cadIdToPmiMap[pmiId])
                    {
                        // The cast throws if an annotation's temporary fingerprint is not a
                        // TemporaryGdtFingerprint.
                        TemporaryGdtFingerprint pmi = (TemporaryGdtFingerprint)pmiAnn.TemporaryFingerprint;

                        // Each fingerprint is tied to the breadcrumb path, so the view shows the
                        // PMI for this subassembly occurrence.
                        cutView.AddEntityToShow(pmi.WithSpecifiedOccurrence(breadCrumbPath));
                    }
                }

                // create a cut body per cut view.
                AddCutBodies(cadDocument, Path.Combine(psFilePath, cadId + ".x_t"), subAssy, viewData.viewName);
            }
        }

        // Creates cut body part and instance then adds them in the cad document.
        private void AddCutBodies(ICadDocument cadDocument, string psFilePath, ICadAssembly topLevelAssy, string viewName)
        {
            // Each entry maps an integer id to a part. That id becomes both the name suffix and
            // the CADID attribute.
            var cutBodies = ReadParasolidFileAndGenerateBrepData(cadDocument, psFilePath);

            foreach (var body in cutBodies)
            {
                ICadPart cutBody = body.Value;
                int clashCheckId = body.Key;
                // For view "Section1" and id 7, the part and its instance are both published as
                // "Section1_7".
                cutBody.PublishedName = viewName + "_" + clashCheckId;
                ICadInstance inst = cadDocument.GetProduct().CreateCadInstance();
                inst.ReferencedEntity = cutBody;
                inst.PublishedName = cutBody.PublishedName;
                // The int id is stored as UInt32. In an unchecked context a negative id wraps, so
                // -1 becomes 4294967295.
                inst.AddImportedAttributeValue("CADID", (UInt32)clashCheckId);

                // Each body gets its own instance under the given assembly. For cut views that
                // assembly is the subassembly the view was created for.
                topLevelAssy.AddInstance(inst);
            }
        }
    } 
}
