/*
 * Turns NX import data already collected into document content: it rebuilds wire-frame points and
 * curve groups on their owning parts or assemblies, renames GDT annotations and copies PMI
 * attributes onto them, and resolves PMI association records into CoreEntityId targets. The
 * targets can be faces, edges, bodies, components, supplemental geometry or other annotations. The
 * methods share the class's lookup maps: componentIdToWireFrameGeometryMap, cadIdToInstancesMap,
 * cadIdToPmiMap, pmiAttributesMap, entityIdToOriginalName and kernelEdgeMapCache. Association
 * targets are located by reversing NX parent crumb ids into a document breadcrumb path and
 * resolving occurrences from it. Wire-frame binding registers each curve group in a cache keyed by
 * group id.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Extensions;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;

#endregion

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public partial class NXAdvancedFormat : CadFileFormat, INXAdvancedFormatService
    {
        #region Wire Frame Geometry Methods
        /// <summary>
        /// For each component with wire-frame data, picks an owner: the instance's referenced
        /// assembly, or else the part found by GetAssociatedCadPart. It removes the owner's
        /// existing curve and B-rep edge groups, creates points directly, collects curves into one
        /// Primitives per group id, and then adds one CurveGroup supplemental geometry per group.
        /// </summary>
        private void BindWireFrameGeometry(ICadDocument cadDocument, int highestPartId)
        {
            using (logger.BeginScope("BindWireFrameGeometry"))
            {
                // Without this map there is nothing to bind, so the method logs a warning and
                // leaves the document unchanged.
                if (componentIdToWireFrameGeometryMap == null)
                {
                    logger.Log(LogLevel.Warning, "null componentIdToWireFrameGeometryMap", Array.Empty<object>());

                    return;
                }

                foreach (KeyValuePair<uint, List<NXWireFrameGeometryInfo>> componentGeometryListPair in componentIdToWireFrameGeometryMap)
                {
                    uint componentId = componentGeometryListPair.Key;

                    // Components with no instance in cadIdToInstancesMap are skipped without a log
                    // entry.
                    if (cadIdToInstancesMap.TryGetValue(componentId, out ICadInstance instance))
                    {
                        ICadDagComponent ownerDagComponent = (ICadDagComponent)instance.ReferencedAssembly
                            ?? GetAssociatedCadPart(cadDocument, highestPartId, componentId);

                        // ToArray takes a snapshot first, so removing entries does not disturb the
                        // enumeration. Clearing before rebuilding means a second binding replaces
                        // the groups instead of adding duplicates.
                        foreach (ICadSupplementalGeometry suppGeom in ownerDagComponent.SupplementalGeometry.ToArray())
                        {
                            // Only curve groups and B-rep edge groups are removed; supplemental
                            // geometry of any other type stays on the owner.
                            if (suppGeom.SupplementalGeometryType == SupplementalGeometryType.CurveGroup
                                || suppGeom.SupplementalGeometryType == SupplementalGeometryType.BrepEdgeGroup)
                            {
                                ownerDagComponent.RemoveSupplementalGeometry(suppGeom);
                            }
                        }

                        List<NXWireFrameGeometryInfo> geometryInfoList = componentGeometryListPair.Value;
                        // The map is created anew for each component. The same group id used in
                        // two components therefore produces two separate CurveGroups, one per
                        // owner.
                        Dictionary<uint, Primitives> groupIdToPrimitivesMap = new Dictionary<uint, Primitives>();

                        foreach (NXWireFrameGeometryInfo geometryInfo in geometryInfoList)
                        {
                            NXEntityType geometryType = geometryInfo.nxEntityType;
                            uint groupId = geometryInfo.groupId;
                            uint cadId = geometryInfo.cadId;
                            Dictionary<string, string> cfw = geometryInfo.cfw;

                            // Entity types other than Point and Curve fall through the switch and
                            // are ignored.
                            switch (geometryType)
                            {
                                case NXEntityType.Point:

                                    // Only the first three values form the coordinate used in the
                                    // check; the full points array is still passed to CreatePoint.
                                    Vector3d point = new Vector3d(geometryInfo.points[0], geometryInfo.points[1], geometryInfo.points[2]);

                                    // Points are checked against the product's geometry-only
                                    // bounding box, and points judged corrupt are dropped
                                    // silently.
                                    if (PointIsNotCorrupt(point, cadDocument.GetProduct().BoundingBoxGeometryOnly))
                                    {
                                        CreatePoint(ownerDagComponent, cadId, geometryInfo.points);
                                    }
                                    break;

                                case NXEntityType.Curve:

                                    // The curve check uses the same bounding box; a rejected curve
                                    // adds nothing to its group.
                                    if (CurveIsNotCorrupt(geometryInfo.points, cadDocument.GetProduct().BoundingBoxGeometryOnly))
                                    {
                                        // The Primitives object is created lazily on the first
                                        // curve of each group. For example, three curves with
                                        // groupId 7 and one with groupId 9 give two Primitives
                                        // objects, and the one for group 7 holds three curves.
                                        if (!groupIdToPrimitivesMap.TryGetValue(groupId, out Primitives primitives))
                                        {
                                            primitives = new Primitives { ObjectType = ObjectType.CurveCoordinates };
                                            groupIdToPrimitivesMap.Add(groupId, primitives);
                                        }

                                        AddCurveGeometryToPrimitives(primitives, cadId, geometryInfo.points, cfw);
                                    }
                                    break;
                            }
                        }

                        logger.Log(LogLevel.Debug, "handling groupIdToPrimitivesMap", Array.Empty<object>());

                        foreach (KeyValuePair<uint, Primitives> groupIdToPrimitivesMapPair in groupIdToPrimitivesMap)
                        {
                            uint groupId = groupIdToPrimitivesMapPair.Key;

                            logger.Log(LogLevel.Debug, "considering groupId:" + groupId, Array.Empty<object>());

                            Primitives primitives = groupIdToPrimitivesMapPair.Value;
                            // Compress runs once per group, after all of that group's curves have
                            // been added and before the primitives become the visual
                            // representation.
                            primitives.Compress();

                            // The group id, formatted with the invariant culture, becomes the
                            // geometry identifier. Group 7 gives the id "7", and the next line
                            // names it "CurveGroup_7".
                            ICadSupplementalGeometry suppGeom = ownerDagComponent.CreateCadGeometry(groupId.ToString(CultureInfo.InvariantCulture), SupplementalGeometryType.CurveGroup);
                            suppGeom.Name = suppGeom.PublishedName = "CurveGroup_" + groupId;
                            suppGeom.VisualRepresentation = primitives;

                            ownerDagComponent.AddGeometry(suppGeom);
                            // The group id is used as the cache key, so later association lookups
                            // by that id can find this geometry.
                            AddSupplementalGeometryToCache(groupId, suppGeom);
                        }
                    }
                }

                logger.Log(LogLevel.Debug, "successful exit of BindWireFrameGeometry", Array.Empty<object>());
            }
        }
        #endregion

        /// <summary>
        /// Clears undesired imported attributes on every product annotation. Then, for each PMI id
        /// in cadIdToPmiMap, it renames that id's annotations from entityIdToOriginalName, stamps a
        /// stable uid, copies the id's attributes from pmiAttributesMap (cleaned if the option is
        /// set), and infers GdtType from a "pmiType" attribute.
        /// </summary>
        private void BuildPmiAttributes(ICadDocument cadDocument)
        {
            using (logger.BeginScope("BuildPmiAttributes"))
            {
                // A null attributes map stops the whole method, so the cleaning and renaming below
                // are skipped as well.
                if (pmiAttributesMap == null)
                {
                    return;
                }

                if (cadDocument.GetProduct().GdtAnnotations.Any())
                {
                    foreach (ICadGdtAnnotation gdt in cadDocument.GetProduct().GdtAnnotations)
                    {
                        logger.Log(LogLevel.Debug, "Clearing undesired imported attributes", Array.Empty<object>());

                        // The same option that controls attribute cleaning below is passed in, so
                        // both passes treat control characters the same way.
                        gdt.ClearUndesiredImportedAttributes(nxAdvancedImportOptions.CleanControlCharactersFromAttributes);
                    }
                }

                logger.Log(LogLevel.Debug, "undesired attributes have been removed", Array.Empty<object>());

                logger.Log(LogLevel.Debug, "looking at annotations and related attributes", Array.Empty<object>());

                foreach (KeyValuePair<uint, ICollection<ICadGdtAnnotation>> pair in cadIdToPmiMap)
                {
                    uint pmiId = pair.Key;

                    logger.Log(LogLevel.Debug, "pmiId: " + pmiId, Array.Empty<object>());

                    ICollection<ICadGdtAnnotation> pmis = pair.Value;

                    // PMI ids with a null or empty annotation list are skipped.
                    if (pmis == null || pmis.Count < 1)
                    {
                        continue;
                    }

                    foreach (ICadGdtAnnotation gdt in pmis)
                    {
                        using (logger.BeginScope("examining gdt: " + gdt.Name))
                        {
                            try
                            {
                                // Renaming and the stable uid happen only when an original name is
                                // recorded for this PMI id.
                                if (entityIdToOriginalName != null && entityIdToOriginalName.Count > 0 && entityIdToOriginalName.TryGetValue(pmiId, out string originalName))
                                {
                                    string sanitizedName;

                                    // IDSYMBOL annotations take the original name outright. An
                                    // empty original name keeps the current name. Otherwise the
                                    // name is combined: for example, name "Dimension" with
                                    // original "D1" becomes Dimension "D1", with Description set
                                    // to that string and both name attributes set to "D1".
                                    if (gdt.Name == "IDSYMBOL")
                                    {
                                        sanitizedName = originalName;
                                    }
                                    else if (string.IsNullOrEmpty(originalName))
                                    {
                                        sanitizedName = gdt.Name;
                                    }
                                    else
                                    {
                                        sanitizedName = gdt.Name + " \"" + originalName + "\"";
                                        gdt.AddImportedAttributeValue("Description", sanitizedName);
                                        gdt.AddImportedAttributeValue("nameComponents.displayName", originalName);
                                        gdt.AddImportedAttributeValue("nameComponents.name", originalName);
                                    }

                                    // Every branch above sets this attribute to the PMI id, so it
                                    // can tie the annotation back to its NX entity.
                                    gdt.AddImportedAttributeValue("__CAD_STABLE_UID", pmiId);
                                    gdt.Name = sanitizedName;
                                }

                                logger.Log(LogLevel.Debug, "correctedName: " + gdt.Name, Array.Empty<object>());

                                // Every annotation that shares this PMI id receives the same
                                // attribute set.
                                if (pmiAttributesMap != null && pmiAttributesMap.Count > 0 && pmiAttributesMap.TryGetValue(pmiId, out Dictionary<string, string> attributesList))
                                {
                                    // Here continue moves on to the next annotation of the same
                                    // PMI id.
                                    if (attributesList == null || attributesList.Count < 1)
                                    {
                                        continue;
                                    }

                                    logger.Log(LogLevel.Debug, "for pmiId: " + pmiId + ", attributesList had " + attributesList.Count + " entries", Array.Empty<object>());

                                    foreach (KeyValuePair<string, string> pmiAttribute in attributesList)
                                    {
                                        string attributeValue = pmiAttribute.Value;

                                        if (nxAdvancedImportOptions.CleanControlCharactersFromAttributes)
                                        {
                                            logger.Log(LogLevel.Debug, "cleaning pair (" + pmiAttribute.Key + ", " + pmiAttribute.Value + ") ", Array.Empty<object>());

                                            // The cleaning call needs the annotation to be a
                                            // CadDocEntity. A failed cast lands in the catch
                                            // below, after any attributes added earlier in this
                                            // loop.
                                            string cleanedValue = ((CadDocEntity)gdt).RemoveTypesettingCharactersFromString(attributeValue);

                                            logger.Log(LogLevel.Debug, "    cleaned value: " + cleanedValue, Array.Empty<object>());

                                            gdt.AddImportedAttributeValue(pmiAttribute.Key, cleanedValue);
                                            logger.Log(LogLevel.Debug, "importedAttribute (" + pmiAttribute.Key + ", " + cleanedValue + ") added to gdt", Array.Empty<object>());
                                        }
                                        else
                                        {
                                            logger.Log(LogLevel.Debug, "keeping original attribute value", Array.Empty<object>());

                                            gdt.AddImportedAttributeValue(pmiAttribute.Key, attributeValue);
                                        }
                                    }

                                    // The type is only inferred when it is still Unknown and a
                                    // "pmiType" attribute exists. Values not listed in the switch
                                    // leave it Unknown.
                                    if (gdt.GdtType == GdtType.Unknown && attributesList.TryGetValue("pmiType", out string gdtType))
                                    {
                                        switch (gdtType)
                                        {
                                            case "PmiTableSection":

                                                logger.Log(LogLevel.Debug, "Setting GdtType to GdtType.Table", Array.Empty<object>());

                                                gdt.GdtType = GdtType.Table;

                                                break;

                                            case "PmiCenterline3d":

                                                logger.Log(LogLevel.Debug, "Setting GdtType to GdtType.CenterLine", Array.Empty<object>());

                                                gdt.GdtType = GdtType.CenterLine;

                                                break;

                                            case "PmiCenterMark":

                                                logger.Log(LogLevel.Debug, "Setting GdtType to GdtType.CenterMark", Array.Empty<object>());

                                                gdt.GdtType = GdtType.CenterMark;

                                                break;

                                            case "BalloonNote":

                                                logger.Log(LogLevel.Debug, "Setting GdtType tp GdtType.BalloonNote", Array.Empty<object>());

                                                gdt.GdtType = GdtType.BalloonNote;

                                                break;

                                            case "PmiCustomSymbol":

                                                logger.Log(LogLevel.Debug, "Setting GdtType to GdtType.CustomSymbol", Array.Empty<object>());

                                                gdt.GdtType = GdtType.CustomSymbol;

                                                break;

                                            case "PmiLineWeld":

                                                logger.Log(LogLevel.Debug, "Setting GdtType to GdtType.LineWeld", Array.Empty<object>());

                                                gdt.GdtType = GdtType.LineWeld;

                                                break;

                                            default:

                                                break;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The error is logged and processing moves on to the next
                                // annotation. Names and attributes already applied to this one
                                // stay in place.
                                logger.Log(LogLevel.Error, "Exception during GDT name sanitation: " + ex.Message + " and call stack: " + ex.StackTrace, Array.Empty<object>());

                                continue;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds a map from NX edge ids to kernel persistent ids by loading the part's B-rep
        /// buffer into a kernel part in Parasolid text format. Each edge can add two keys: its
        /// parsed id attribute and its XT entity id. The result is empty when the part has no
        /// geometry, the buffer is empty, or kernel part creation returns null.
        /// </summary>
        private Dictionary<uint, int> KernelEdgeMapForPart(ICadPart cadPart, ICadKernel kernel)
        {
            var edgeIdToPersistentId = new Dictionary<uint, int>();

            if (!cadPart.HasGeometry)
            {
                return edgeIdToPersistentId;
            }

            cadPart.GetBrepData(out byte[] buffer, out int bufferSize);

            if (bufferSize <= 0)
            {
                return edgeIdToPersistentId;
            }

            IKernelPart kernelPart = null;
            try
            {
                kernelPart = kernel.GetFactory().CreateKernelPart(kernel, buffer, buffer.Length, EParasolidFormatType.Text);
                if (kernelPart == null)
                {
                    return edgeIdToPersistentId;
                }

                foreach (IKernelEdge kernelEdge in kernelPart.GetKernelEdges())
                {
                    // The id attribute is written with the indexer, so it overwrites any entry.
                    // The XT entity id is added only when its key is absent, so attribute mappings
                    // win on a collision. For example, if one edge's attribute is "42" and another
                    // edge's XT id is 42, key 42 maps to the attributed edge.
                    string selmevexIdAttribute = kernelPart.GetSelmevexIdAttribute(kernelEdge.EdgeId);

                    if (!string.IsNullOrEmpty(selmevexIdAttribute))
                    {
                        // A non-numeric attribute makes uint.Parse throw out of this method; the
                        // finally block still deletes the kernel part first.
                        uint edgeId = uint.Parse(selmevexIdAttribute);
                        edgeIdToPersistentId[edgeId] = kernelEdge.EdgePersistentId;
                    }

                    if (!edgeIdToPersistentId.ContainsKey((uint)kernelEdge.EdgeXTEntityId))
                    {
                        edgeIdToPersistentId.Add((uint)kernelEdge.EdgeXTEntityId, kernelEdge.EdgePersistentId);
                    }
                }
            }
            finally
            {
                // The kernel part is deleted on every exit path, including the early return and
                // exceptions, so the map must be filled before this point.
                kernelPart?.Delete();
            }

            return edgeIdToPersistentId;
        }

        //This is an alternative for the cadPart.Occurrences, it will get all the occurences including the child components also.
        private static IEnumerable<ICadPartOccurrence> GetDescendantParts(ICadAssemblyOccurrence assemblyOccurrence)
        {
            // Recursion is depth-first in Nodes order. Assembly occurrences are walked through but
            // never yielded themselves.
            foreach (ICadComponentOccurrence child in assemblyOccurrence.Nodes)
            {
                if (child is ICadPartOccurrence partOccurrence)
                {
                    yield return partOccurrence;
                }
                else if (child is ICadAssemblyOccurrence assemblyOcc)
                {
                    foreach (ICadPartOccurrence part in GetDescendantParts(assemblyOcc))
                    {
                        yield return part;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the owner occurrence from the reversed parent crumb path. A part owner is
        /// returned on its own. For an assembly owner, it returns the descendant part occurrences
        /// whose instance is one of the assembly's instances matching ownerBodyId. Being an
        /// iterator, nothing runs, not even the debug log, until enumeration.
        /// </summary>
        private IEnumerable<ICadPartOccurrence> GetOccurrencesTargetedByAssociation(ICadDocument cadDocument, NXAssociatedEntityInfo associationInfo)
        {
            logger.Log(LogLevel.Debug, "entityInfo.pmiId: " + associationInfo.pmiId + " assocEntityType: " + associationInfo.associatedEntityType + " assocEntityId: " + associationInfo.associatedEntityId, Array.Empty<object>());

            IList<int> parentCrumbpath = associationInfo.parentCrumbPath.Path;

            CadDocBreadCrumbPath ownerCrumbPath = GetCorrectCrumbPath(cadDocument, parentCrumbpath.Reverse());
            if (ownerCrumbPath == null)
            {
                yield break;
            }

            ICadComponentOccurrence ownerOccurrence = cadDocument.GetProduct().OccurrenceByBreadcrumb(ownerCrumbPath.Path);

            if (ownerOccurrence is ICadAssemblyOccurrence ownerAssemblyOccurrence)
            {
                // A HashSet gives fast membership tests. An ownerBodyId of 0 produces an empty
                // set, so an assembly owner then yields no parts.
                HashSet<ICadInstance> bodyInstances = InstancesOfBodyById(ownerAssemblyOccurrence.ReferencedAssembly, associationInfo.ownerBodyId).ToHashSet();
                IEnumerable<ICadPartOccurrence> descendantPartOccurrences = GetDescendantParts(ownerAssemblyOccurrence);

                foreach (ICadPartOccurrence part in descendantPartOccurrences)
                {
                    if (bodyInstances.Contains(part.Instance))
                    {
                        yield return part;
                    }
                }
            }
            else if (ownerOccurrence is ICadPartOccurrence ownerPartOccurrence)
            {
                yield return ownerPartOccurrence;
            }
        }

        /// <summary>
        /// For each targeted occurrence, finds the B-rep face whose pid equals the associated
        /// entity id, cast to int. Occurrences whose part has no such face add nothing.
        /// </summary>
        private IEnumerable<CoreEntityId> FaceAssociationTargets(NXAssociatedEntityInfo associationInfo, ICadDocument cadDocument)
        {
            IEnumerable<ICadPartOccurrence> occurrencesOfAssociationTarget = GetOccurrencesTargetedByAssociation(cadDocument, associationInfo);

            foreach (ICadPartOccurrence occurrence in occurrencesOfAssociationTarget)
            {
                ICadFace face = occurrence.ReferencedPart.FindBrepFaceByPid((int)associationInfo.associatedEntityId);

                if (face != null)
                {
                    yield return CoreEntityIdFactory.CreateCoreEntityId(face, occurrence);
                }
            }
        }

        private IEnumerable<CoreEntityId> EdgeAssociationTargets(NXAssociatedEntityInfo associationInfo, ICadDocument cadDocument, ICadKernel kernel)
        {
            IEnumerable<ICadPartOccurrence> occurrencesOfAssociationTarget = GetOccurrencesTargetedByAssociation(cadDocument, associationInfo);

            foreach (ICadPartOccurrence occurrence in occurrencesOfAssociationTarget)
            {
                // The cache is keyed by referenced part, so occurrences of the same part share one
                // translation map.
                Dictionary<uint, int> idTranslation = kernelEdgeMapCache.GetOrAdd(occurrence.ReferencedPart, KernelEdgeMapForPart(occurrence.ReferencedPart, kernel));

                // The associated NX id is matched against both attribute ids and XT entity ids in
                // the map, and the persistent id found is then used to locate the edge.
                if (idTranslation.TryGetValue(associationInfo.associatedEntityId, out int pEdge))
                {
                    EdgeCurve edge = occurrence.ReferencedPart.FindEdgeByPid(pEdge);

                    if (edge != null)
                    {
                        yield return CoreEntityIdFactory.CreateCoreEntityId(edge, occurrence);
                    }
                }
            }
        }

        /// <summary>
        /// Matches instances whose PublishedName, split on underscores, contains the body id's
        /// decimal text as a whole token. With bodyId 12, "Body_12_3" matches but "Body_123" does
        /// not. A body id of 0 matches nothing.
        /// </summary>
        private IEnumerable<ICadInstance> InstancesOfBodyById(ICadAssembly ownerAssembly, uint bodyId)
        {
            if (bodyId == 0)
            {
                return new List<ICadInstance>();
            }

            return ownerAssembly.Instances.Where(instance => instance.PublishedName.Split('_').Contains(bodyId.ToString())).ToList();
        }

        /// <summary>
        /// Builds breadcrumb paths from the owner path by appending an instance id and its
        /// referenced entity id. A component gives one path, from cadIdToInstancesMap. A body gives
        /// one path per matching instance. Each path is resolved to an occurrence: a part yields
        /// one id, and an assembly yields one id per descendant part.
        /// </summary>
        private IEnumerable<CoreEntityId> BodyOrComponentAssociationTargets(ICadDocument cadDocument, IEnumerable<int> nxParentCrumbIds, NXAssociatedEntityInfo entityInfo, bool mergeBodies)
        {
            using (logger.BeginScope("BodyOrComponentAssociationTargets, checking association between PMI:" + entityInfo.pmiId + " and instance " + entityInfo.associatedEntityType + " with id:" + entityInfo.associatedEntityId))
            {
                CadDocBreadCrumbPath ownerCrumbPath = GetCorrectCrumbPath(cadDocument, nxParentCrumbIds.Reverse());
                if (ownerCrumbPath == null)
                {
                    logger.Log(LogLevel.Warning, "couldn't find ownerCrumbPath", Array.Empty<object>());
                    yield break;
                }

                Collection<CadDocBreadCrumbPath> associationTargetPaths = new Collection<CadDocBreadCrumbPath>();

                if (entityInfo.associatedEntityType == NXEntityType.Component)
                {
                    if (!cadIdToInstancesMap.TryGetValue(entityInfo.associatedEntityId, out ICadInstance ownerInstance))
                    {
                        logger.Log(LogLevel.Warning, "couldn't find associated component Instance", Array.Empty<object>());
                        yield break;
                    }
                    // The component case extends ownerCrumbPath in place, which is fine because
                    // only one path is built here.
                    ownerCrumbPath.AddId(ownerInstance.Id);
                    ownerCrumbPath.AddId(ownerInstance.ReferencedEntity.Id);

                    associationTargetPaths.Add(ownerCrumbPath);
                }
                else if (entityInfo.associatedEntityType == NXEntityType.Body)
                {
                    // When bodies are merged, body associations yield nothing.
                    if (mergeBodies)
                    {
                        logger.Log(LogLevel.Information, "MergeBodies is active ==> this association is disabled.", Array.Empty<object>());
                        yield break;
                    }

                    // The last id in the owner path is taken as the owning assembly's id. If no
                    // assembly has that id, the instance list is empty and the warning below ends
                    // the enumeration.
                    ICadAssembly ownerAssembly = cadDocument.GetProduct().AssemblyById(ownerCrumbPath.Path.Last());
                    List<ICadInstance> applicabeInstances = ownerAssembly == null
                        ? new List<ICadInstance>()
                        : InstancesOfBodyById(ownerAssembly, entityInfo.associatedEntityId).ToList();

                    if (applicabeInstances.Count == 0)
                    {
                        logger.Log(LogLevel.Warning, "couldn't find correct body instances", Array.Empty<object>());
                        yield break;
                    }

                    foreach (ICadInstance instance in applicabeInstances)
                    {
                        // Each body instance gets its own copy of the owner path, so the appended
                        // ids do not pile up across instances.
                        CadDocBreadCrumbPath occCrumbPath = new CadDocBreadCrumbPath(ownerCrumbPath);
                        occCrumbPath.AddId(instance.Id);
                        occCrumbPath.AddId(instance.ReferencedEntity.Id);
                        associationTargetPaths.Add(occCrumbPath);
                    }
                }

                foreach (CadDocBreadCrumbPath aTPath in associationTargetPaths)
                {
                    ICadComponentOccurrence nxOcc = cadDocument.GetProduct().OccurrenceByBreadcrumb(aTPath.Path);

                    // An unresolvable path is skipped with a warning, and the remaining paths are
                    // still tried.
                    if (nxOcc == null)
                    {
                        logger.Log(LogLevel.Warning, "couldn't find occurrence instance from crumbpath", Array.Empty<object>());
                        continue;
                    }

                    if (nxOcc is ICadPartOccurrence)
                    {
                        yield return CoreEntityIdFactory.CreateCoreEntityId(nxOcc);
                    }
                    else if (nxOcc is ICadAssemblyOccurrence ICadAssemblyOccurrence)
                    {
                        foreach (ICadPartOccurrence partOcc in GetDescendantParts(ICadAssemblyOccurrence))
                        {
                            yield return CoreEntityIdFactory.CreateCoreEntityId(partOcc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the owner instance by id (cast to uint) and returns only the associated
        /// supplemental geometry whose OwnerComponentId equals the instance's referenced entity id.
        /// This way a shared group id never resolves to geometry on another component.
        /// </summary>
        private IEnumerable<CoreEntityId> SupplementalGeometryAssociationTargets(int ownerInstanceId, NXAssociatedEntityInfo entityInfo)
        {
            if (!cadIdToInstancesMap.TryGetValue((uint)ownerInstanceId, out ICadInstance ownerInstance))
            {
                yield break;
            }

            ICadDagComponent ownerDagComponent = ownerInstance.ReferencedEntity;

            IEnumerable<ICadSupplementalGeometry> associatedSuppGeoms = GetAssociatedSupplementalGeometry(entityInfo.associatedEntityId);

            // A null result from the lookup means no targets, as opposed to an error.
            if (associatedSuppGeoms == null)
            {
                yield break;
            }

            foreach (ICadSupplementalGeometry associatedSuppGeom in associatedSuppGeoms)
            {
                if (associatedSuppGeom.OwnerComponentId == ownerDagComponent.Id)
                {
                    yield return CoreEntityIdFactory.CreateCoreEntityId(associatedSuppGeom);
                }
            }
        }

        private IEnumerable<CoreEntityId> GdtToGdtAssociationTargets(NXAssociatedEntityInfo entityInfo)
        {
            // The indexer is used without checking for the key first, so the associated id must
            // already be present in cadIdToPmiMap.
            IEnumerable<ICadGdtAnnotation> associatedGdts = cadIdToPmiMap[entityInfo.associatedEntityId];

            foreach (ICadGdtAnnotation gdt in associatedGdts)
            {
                yield return CoreEntityIdFactory.CreateCoreEntityId(gdt);
            }
        }

        /// <summary>
        /// Parses the text between the last space and the last underscore. "Note 17_2" gives start
        /// 5 and end 7, so "17" parses to 17. With no underscore after the last space, the text
        /// runs to the end: "Note 17" also gives 17. With no space at all, start is 0.
        /// </summary>
        private uint getNXEntityIdFromCompositeAnnotationName(string compositeName)
        {
            int start = compositeName.LastIndexOf(" ") + 1;
            int end = compositeName.LastIndexOf("_");
            if (end < start)
            {
                end = compositeName.Length;
            }
            uint entityId = 0;
            try
            {
                // Non-numeric text is logged and returns 0, so callers cannot tell a failure apart
                // from an id of 0.
                entityId = uint.Parse(compositeName.Substring(start, end - start));
            }
            catch (Exception e)
            {
                logger.Log(LogLevel.Error, "failed to get entityId from compositeName: " + compositeName + ", error: " + e.Message, Array.Empty<object>());
                entityId = 0;
            }
            return entityId;
        }

        /// <summary>
        /// Returns everything from the last underscore to the end, including the underscore: "Note
        /// 17_2" gives "_2". If no underscore follows the last space, end is the length and the
        /// result is empty; start is used only in that comparison.
        /// </summary>
        private string getInstanceStringFromCompositeAnnotationName(string name)
        {
            int start = name.LastIndexOf(" ") + 1;
            int end = name.LastIndexOf("_");
            if (end < start)
            {
                end = name.Length;
            }
            return name.Substring(end);
        }
    }
}
