/*
 * Static helpers for translating JT data into the CAD document model and back, grouped in one
 * partial class. Native string handles become managed strings. Imported assembly trees are tidied
 * by collapsing assemblies that only wrap one part. Face, edge and supplemental geometry ids are
 * tied to GDT annotations through shared dictionaries held in JtPmi: MapFaceAndEdgeIds fills
 * JtPmi.jtEntityId2CoreEntityId per part, and SetupFaceAssociations reads and extends that same
 * map while rewriting annotation links. The remaining helpers cover part loading with fallbacks,
 * node naming, PMI id strings, and small vector and mesh checks used on PMI geometry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Microsoft.Extensions.Logging;

internal partial class JtGlobalFunctions
{
    /// <summary>
    /// Native test for an empty wide string. ToManagedString calls it before asking for the
    /// character buffer, so an empty value never reaches the marshaller.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool IsWideStringEmpty(std.Block32Bytes05* str);

    /// <summary>
    /// Returns a pointer to the wide string's UTF-16 characters, which Marshal.PtrToStringUni reads
    /// up to the first null character.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* GetWideStringChars(std.Block32Bytes05* str);

    /// <summary>
    /// Narrow-string counterpart of IsWideStringEmpty, checked first by the second ToManagedString
    /// overload.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool IsStringEmpty(std.s* str);

    /// <summary>
    /// Returns the narrow string's characters as an sbyte pointer, which Marshal.PtrToStringAnsi
    /// decodes with the system ANSI code page.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* GetStringChars(std.s* str);

    /// <summary>
    /// Thin wrapper used by CreatePmiModelView to create a PMI entity of the given type under an
    /// owning unit hierarchy.
    /// </summary>
    internal static unsafe JtkPMIEntity* CreatePmiEntity(JtkEntity.TypeID typeId, JtkUnitHierarchy* owner)
    {
        return JtkPMIEntity.Create(typeId, owner);
    }

    /// <summary>
    /// Returns a node name that is unique within the given name counts.
    /// </summary>
    /// <param name="nameCounts">The number of times each name was handed out.</param>
    /// <param name="dagBase">The node to name.</param>
    /// <param name="exportOptions">The export options.</param>
    /// <returns>The unique name.</returns>
    internal static string GetUniqueNodeName(Dictionary<string, int> nameCounts, ICadDagBase dagBase, JtExportOptions exportOptions)
    {
        // An empty string means no name has been found yet, and every later step tests for that.
        // When names are concealed the value stays empty, so only the id-based fallback is used.
        string name = "";
        if (!exportOptions.ConcealNames)
        {
            if (!string.IsNullOrEmpty(dagBase.PublishedName))
            {
                name = dagBase.PublishedName;
            }

            // A component without its own published name borrows the first non-empty published
            // name among the instances that place it. Part occurrences and assembly occurrences
            // are searched through different collections.
            if (string.IsNullOrEmpty(name))
            {
                ICadPart part = dagBase as ICadPart;
                ICadAssembly assembly = dagBase as ICadAssembly;
                if (part != null)
                {
                    foreach (ICadComponentOccurrence occurrence in part.PartOccurrences)
                    {
                        name = occurrence.Instance.PublishedName;
                        if (!string.IsNullOrEmpty(name))
                        {
                            break;
                        }
                    }
                }
                else if (assembly != null)
                {
                    foreach (ICadComponentOccurrence occurrence in assembly.AssemblyOccurrences)
                    {
                        // Occurrences with a null Instance are passed over rather than ending the
                        // search.
                        if (occurrence.Instance != null)
                        {
                            name = occurrence.Instance.PublishedName;
                            if (!string.IsNullOrEmpty(name))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        // The fallback name is built from the node's id; for example, id 42 gives "node42".
        if (string.IsNullOrEmpty(name))
        {
            name = "node" + dagBase.Id;
        }

        // nameCounts is shared across calls and records how often each base name has been handed
        // out. The first use gets the bare name and later uses get a numeric suffix; for example,
        // three nodes named "Bolt" become "Bolt", "Bolt 2" and "Bolt 3".
        int count;
        if (!nameCounts.TryGetValue(name, out count))
        {
            count = 1;
            nameCounts.Add(name, 1);
        }
        else
        {
            count = nameCounts[name] + 1;
            nameCounts[name] = count;
        }

        if (count > 1)
        {
            // InvariantCulture keeps the suffix digits independent of the current locale.
            name = name + (" " + count.ToString(CultureInfo.InvariantCulture));
        }

        return name;
    }

    internal static unsafe string ToManagedString(std.Block32Bytes05* inString)
    {
        // Empty strings return "" at once, without touching the character pointer.
        if (IsWideStringEmpty(inString))
        {
            return "";
        }

        return Marshal.PtrToStringUni((IntPtr)GetWideStringChars(inString));
    }

    internal static unsafe string ToManagedString(std.s* inString)
    {
        if (IsStringEmpty(inString))
        {
            return "";
        }

        // Narrow text is decoded with the system ANSI code page, unlike the UTF-16 overload above.
        return Marshal.PtrToStringAnsi((IntPtr)GetStringChars(inString));
    }

    /// <summary>
    /// Records the original units of the component as an imported attribute.
    /// </summary>
    internal static void AddOriginalUnitsAttribute(ICadDagComponent dagComponent, JtkUnits units)
    {
        // Only the listed unit values add an "OriginalUnits" attribute; any other enum value
        // leaves the component unchanged.
        switch (units)
        {
            case JtkUnits.JtkUNKNOWN:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "UNKNOWN");
                break;
            case JtkUnits.JtkMICROMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "MICROMETERS");
                break;
            case JtkUnits.JtkMILLIMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "MILLIMETERS");
                break;
            case JtkUnits.JtkCENTIMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "CENTIMETERS");
                break;
            case JtkUnits.JtkDECIMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "DECIMETERS");
                break;
            case JtkUnits.JtkMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "METERS");
                break;
            case JtkUnits.JtkKILOMETERS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "KILOMETERS");
                break;
            case JtkUnits.JtkINCHES:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "INCHES");
                break;
            case JtkUnits.JtkFEET:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "FEET");
                break;
            case JtkUnits.JtkYARDS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "YARDS");
                break;
            case JtkUnits.JtkMILES:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "MILES");
                break;
            case JtkUnits.JtkMILS:
                dagComponent.AddImportedAttributeValue("OriginalUnits", "MILS");
                break;
        }
    }

    /// <summary>
    /// Returns a copy of the path with its last id replaced by the part id.
    /// </summary>
    internal static CadDocBreadCrumbPath ReplaceLeafId(CadDocBreadCrumbPath assyCrumbPath, int partId)
    {
        // The new path copies every id except the last, then appends the part id. For example, [1,
        // 5, 9] with part id 12 gives [1, 5, 12], and an empty path gives just [12].
        CadDocBreadCrumbPath path = new CadDocBreadCrumbPath();
        for (int index = 0; index < assyCrumbPath.Path.Count - 1; index++)
        {
            path.AddId(assyCrumbPath.Path[index]);
        }

        path.AddId(partId);
        return path;
    }

    /// <summary>
    /// Copies attributes, supplemental geometry, annotations and views of a removed assembly onto its part.
    /// </summary>
    internal static void CopyAssemblyContentToPart(ICadAssembly fromDeadAssembly, ICadPart targetPart)
    {
        // Attributes are copied first. Supplemental geometry and GDT annotations are then
        // deep-copied with the part as their new owner, so they no longer refer to the assembly
        // that is about to be removed.
        targetPart.CopyImportedAttributesFromComponent(fromDeadAssembly);
        foreach (ICadSupplementalGeometry geometry in fromDeadAssembly.SupplementalGeometry)
        {
            targetPart.AddGeometry(geometry.DeepCopy(targetPart, false));
        }

        foreach (ICadGdtAnnotation annotation in fromDeadAssembly.GdtAnnotations)
        {
            targetPart.AddGdt(annotation.DeepCopy(targetPart));
        }

        // Views are taken over only when the part has none of its own, so the part's existing
        // views are never mixed with the assembly's views.
        if (targetPart.ViewCount == 0)
        {
            foreach (INamedView view in fromDeadAssembly.Views)
            {
                INamedView viewCopy = view.DeepCopy(targetPart);
                targetPart.AddView(viewCopy);
                // Each copied view still points at entities through the assembly's paths. The
                // fingerprints are therefore rebased: their component id becomes the part id, and
                // the last id of their occurrence path becomes the part id.
                foreach (ICoreFingerprint fingerprint in viewCopy.EntitiesToShow)
                {
                    TemporaryGdtFingerprint gdtFingerprint = fingerprint as TemporaryGdtFingerprint;
                    if (gdtFingerprint != null)
                    {
                        gdtFingerprint.ResetComponentId(targetPart.Id);
                        gdtFingerprint.WithSpecifiedOccurrence(ReplaceLeafId(gdtFingerprint.OccurrencePath, targetPart.Id));
                        continue;
                    }

                    TemporarySupplementalGeometryFingerprint geometryFingerprint = fingerprint as TemporarySupplementalGeometryFingerprint;
                    if (geometryFingerprint != null)
                    {
                        geometryFingerprint.ResetComponentId(targetPart.Id);
                        geometryFingerprint.WithSpecifiedOccurrence(ReplaceLeafId(geometryFingerprint.OccurrencePath, targetPart.Id));
                        continue;
                    }

                    TemporaryOccurrencesFingerprint occurrencesFingerprint = fingerprint as TemporaryOccurrencesFingerprint;
                    if (occurrencesFingerprint != null)
                    {
                        // The occurrences fingerprint's path is rewritten in place, by clearing it
                        // and adding the rebuilt path, because ReplaceLeafId returns a new object.
                        CadDocBreadCrumbPath newPath = ReplaceLeafId(occurrencesFingerprint.BreadCrumbPath, targetPart.Id);
                        occurrencesFingerprint.BreadCrumbPath.Clear();
                        occurrencesFingerprint.BreadCrumbPath.AddPath(newPath);
                    }
                }
            }
        }

        // Name and published name are both set from the assembly name as the last step, so the
        // part carries the removed assembly's name in the translated tree.
        targetPart.Name = fromDeadAssembly.Name;
        targetPart.PublishedName = fromDeadAssembly.Name;
    }

    /// <summary>
    /// Returns the single part instance that the assembly merely wraps, or null.
    /// </summary>
    internal static ICadInstance FindWrappedPartInstance(ICadAssembly assy)
    {
        // Instances are copied into a list so they can be indexed. instances[1] is read only when
        // InstanceCount is 2, because of short-circuit evaluation.
        List<ICadInstance> instances = new List<ICadInstance>(assy.Instances);
        // An assembly counts as a wrapper when it has one instance, or two where the second is
        // named "Section Geometry". In addition, the first instance must have an identity
        // transform and point at a part whose name contains the assembly name. For example,
        // assembly "Bracket" holding part "Bracket_body" unmoved qualifies; a moved part, or a
        // part named otherwise, does not.
        if (assy.InstanceCount == 1 || (assy.InstanceCount == 2 && instances[1].Name == "Section Geometry"))
        {
            ICadInstance instance = instances[0];
            if (instance.Transform.IsIdentity() && instance.ReferencedPart != null)
            {
                if (instance.ReferencedPart.Name.Contains(assy.Name))
                {
                    return instance;
                }
            }
        }

        return null;
    }

    internal static void CollapseWrapperAssemblies(int actionId, ICadProduct product, JtImportOptions importOptions, ICadAssembly assembly, List<ICadAssembly> deadAssemblies, List<ICadPart> wrappedParts)
    {
        // The loop iterates over a copy so that it can remove instances from the assembly and the
        // product without breaking the enumeration.
        foreach (ICadInstance instance in new List<ICadInstance>(assembly.Instances))
        {
            if (instance.ReferencedAssembly == null)
            {
                continue;
            }

            ICadAssembly subAssembly = instance.ReferencedAssembly;
            // The wrapper test runs for every sub-assembly, but its result is used only when the
            // sub-assembly is not section geometry.
            ICadInstance wrappedInstance = FindWrappedPartInstance(subAssembly);
            // Sub-assemblies named "Section Geometry" are dropped entirely. Their instance is
            // removed now, and the assembly is queued in deadAssemblies for later removal.
            if (subAssembly.Name == "Section Geometry")
            {
                if (!deadAssemblies.Contains(subAssembly))
                {
                    deadAssemblies.Add(subAssembly);
                }

                assembly.RemoveInstance(instance);
                product.RemoveInstance(instance);
            }
            else if (wrappedInstance != null && importOptions.NXAdvancedMergeBodies)
            {
                // Wrappers are collapsed only when NXAdvancedMergeBodies is on. The instance is
                // redirected from the wrapper assembly straight to the wrapped part, and its
                // original reference is cleared.
                instance.OriginalReferencedEntity = null;
                ICadPart part = wrappedInstance.ReferencedPart;
                instance.ReferencedEntity = part;
                // wrappedParts ensures that a part reached through several instances receives the
                // wrapper's content only once.
                if (!wrappedParts.Contains(part))
                {
                    CopyAssemblyContentToPart(subAssembly, part);
                    wrappedParts.Add(part);
                }

                if (!deadAssemblies.Contains(subAssembly))
                {
                    deadAssemblies.Add(subAssembly);
                }
            }
            else
            {
                // Assemblies that are neither section geometry nor collapsible wrappers are
                // searched recursively, so wrappers at any depth are found.
                CollapseWrapperAssemblies(actionId, product, importOptions, subAssembly, deadAssemblies, wrappedParts);
            }
        }
    }

    internal static void RemoveWrapperAssemblies(int actionId, ICadProduct product, JtImportOptions importOptions)
    {
        // Both lists are filled across the whole recursion, so each dead assembly and each wrapped
        // part is recorded once, however many instances lead to it.
        List<ICadAssembly> deadAssemblies = new List<ICadAssembly>();
        List<ICadPart> wrappedParts = new List<ICadPart>();
        // Collapsing only redirects instances and collects assemblies. Deletion waits until the
        // whole tree has been walked, so no assembly is removed while it is still being traversed.
        CollapseWrapperAssemblies(actionId, product, importOptions, product.RootAssembly, deadAssemblies, wrappedParts);
        foreach (ICadAssembly deadAssembly in deadAssemblies)
        {
            // A dead assembly's own instances, including the one pointing to the wrapped part, are
            // removed from the product before the assembly itself.
            foreach (ICadInstance instance in deadAssembly.Instances)
            {
                product.RemoveInstance(instance);
            }

            product.RemoveAssembly(deadAssembly);
        }
    }

    internal static int GetJtEntityId(IKernelPart inFromKernelPart, int xtEntityPid)
    {
        // JT_ENTITY_PROP is tried first, and XT_ENTITY_ID only when that lookup yields -1. A -1
        // from both lookups is returned as is, and the callers here skip that value.
        int id = inFromKernelPart.GetIdAttribute(xtEntityPid, "JT_ENTITY_PROP");
        if (id == -1)
        {
            id = inFromKernelPart.GetIdAttribute(xtEntityPid, "XT_ENTITY_ID");
        }

        return id;
    }

    internal static int CountMatchingSupplementalGeometry(ICadDagComponent component)
    {
        int count = 0;
        if (component.SupplementalGeometry != null)
        {
            foreach (ICadSupplementalGeometry geometry in component.SupplementalGeometry)
            {
                // Only reference geometry and b-rep curves are counted; a null collection counts
                // as 0.
                if (geometry.SupplementalGeometryType == SupplementalGeometryType.BrepCurve || geometry.SupplementalGeometryType == SupplementalGeometryType.ReferenceGeometry)
                {
                    count = count + 1;
                }
            }
        }

        return count;
    }

    internal static unsafe void MapFaceAndEdgeIds(JtkPart* jtPart, IKernelPart inFromKernelPart, ICadPart inToCadPart)
    {
        // The map is keyed by the part's JT id string and built only once; a later call for the
        // same part id leaves the stored map untouched.
        string partId = JtOpen.GetJtkId((JtkHierarchy*)jtPart);
        Dictionary<int, CoreEntityId> idMap = null;
        if (!JtPmi.jtEntityId2CoreEntityId.TryGetValue(partId, out idMap))
        {
            idMap = new Dictionary<int, CoreEntityId>();
            foreach (int facePid in inFromKernelPart.GetFacePids())
            {
                int jtId = GetJtEntityId(inFromKernelPart, facePid);
                // Faces are added before edges, and the first pid seen for a JT id wins. An edge
                // that shares a JT id with a face is therefore not mapped.
                if (jtId != -1 && !idMap.ContainsKey(jtId))
                {
                    idMap.Add(jtId, new CoreEntityId(EntityType.Face, facePid, inToCadPart.Id, null));
                }
            }

            foreach (int edgePid in inFromKernelPart.GetEdgePids())
            {
                int jtId = GetJtEntityId(inFromKernelPart, edgePid);
                if (jtId != -1 && !idMap.ContainsKey(jtId))
                {
                    idMap.Add(jtId, new CoreEntityId(EntityType.Edge, edgePid, inToCadPart.Id, null));
                }
            }

            // The finished map is stored in the shared JtPmi dictionary, where
            // SetupFaceAssociations later reads and updates it.
            JtPmi.jtEntityId2CoreEntityId.Add(partId, idMap);
        }
    }

    internal static void UpdateGdtAssociations(int jtEntityId, int cadPartId, EntityType entityType, List<GdtAssociationId> associationList, Dictionary<int, CoreEntityId> faceOrEdgeIdToCoreEntityId, int faceId)
    {
        foreach (GdtAssociationId association in associationList)
        {
            // Only associations whose entity type and JT id both match the current face or edge
            // are handled.
            if (entityType != association.entityType || jtEntityId != association.id)
            {
                continue;
            }

            ICadGdtAnnotation gdtAnnotation = association.gdtAnnotation;
            // Only face and edge associations are rewritten; an association of any other type with
            // a matching id is left alone.
            if (entityType != EntityType.Edge && entityType != EntityType.Face)
            {
                continue;
            }

            CoreEntityId coreEntityId = null;
            bool found = false;
            bool replaced = false;
            // The annotation's existing links are searched for one with the same id and type. If
            // that link belongs to another part, it is replaced by a new id naming this part and
            // the kernel pid passed as faceId. The map entry for the JT id is then dropped so that
            // the new id can be stored.
            foreach (CoreEntityId existing in gdtAnnotation.GdtAssociations)
            {
                if (existing.EntityId == jtEntityId && existing.EntityType == entityType)
                {
                    found = true;
                    if (cadPartId != existing.ParentId)
                    {
                        gdtAnnotation.RemoveGdtAssociation(existing);
                        coreEntityId = new CoreEntityId(entityType, faceId, cadPartId, null);
                        gdtAnnotation.AddGdtAssociation(coreEntityId);
                        faceOrEdgeIdToCoreEntityId.Remove(jtEntityId);
                        replaced = true;
                        break;
                    }

                    // A link already tied to this part is kept as it is, and the map is not
                    // touched.
                    coreEntityId = existing;
                    break;
                }
            }

            // When no link exists, a new one is added and recorded in the map, the same way a
            // replacement is.
            if (!found)
            {
                coreEntityId = new CoreEntityId(entityType, faceId, cadPartId, null);
                gdtAnnotation.AddGdtAssociation(coreEntityId);
            }
            else if (!replaced)
            {
                continue;
            }

            CoreEntityId alreadyMapped = null;
            // The map holds one entry per JT id; a second link for an id already present is logged
            // at Debug level and not stored.
            if (!faceOrEdgeIdToCoreEntityId.TryGetValue(jtEntityId, out alreadyMapped))
            {
                faceOrEdgeIdToCoreEntityId.Add(jtEntityId, coreEntityId);
            }
            else
            {
                JtOpen.logger.Log(LogLevel.Debug, "Duplicate Face/Edge id: " + jtEntityId + " already in faceOrEdgeIdToCoreEntityId" + alreadyMapped);
            }
        }
    }

    internal static unsafe void SetupFaceAssociations(JtkPart* jtPart, IKernelPart inFromKernelPart, ICadPart inToCadPart)
    {
        using (new LogScope(JtOpen.logger, "SetupFaceAssociationsPast"))
        {
            // Both dictionaries are shared state in JtPmi. The association lists are null until
            // PMI data has been read, and then there is nothing to link.
            Dictionary<string, Dictionary<string, List<GdtAssociationId>>> ownerIdToAssociations = JtPmi.ownerIdToGdtCADIdToAssociationList;
            Dictionary<string, Dictionary<int, CoreEntityId>> entityIdMaps = JtPmi.jtEntityId2CoreEntityId;
            if (ownerIdToAssociations == null)
            {
                JtOpen.logger.Log(LogLevel.Information, "No AssociationsLists yet");
                return;
            }

            string partId = JtOpen.GetJtkId((JtkHierarchy*)jtPart);
            // The lookup runs in three steps: the root id is taken from the part id, the root id
            // leads to the per-part lists, and the part id leads to this part's association list.
            // A miss at any step is logged and the method returns without changes.
            string rootId = JtOpen.GetRootIdFromEntityIdString(partId);
            if (string.IsNullOrEmpty(rootId))
            {
                JtOpen.logger.Log(LogLevel.Warning, "Couldn't find rootId");
                return;
            }

            Dictionary<string, List<GdtAssociationId>> gdtIdToAssociations = null;
            if (!ownerIdToAssociations.TryGetValue(rootId, out gdtIdToAssociations))
            {
                JtOpen.logger.Log(LogLevel.Warning, "ownerIdToGdtCADIdToAssociationList does not contain rootId " + rootId);
                return;
            }

            List<GdtAssociationId> associations = null;
            if (!gdtIdToAssociations.TryGetValue(partId, out associations))
            {
                JtOpen.logger.Log(LogLevel.Warning, "no list of part associations");
                return;
            }

            Dictionary<int, CoreEntityId> faceOrEdgeIdToCoreEntityId = null;
            // Unlike MapFaceAndEdgeIds, this method creates a missing map for the part and
            // registers it, so later calls see the same instance.
            if (!entityIdMaps.TryGetValue(partId, out faceOrEdgeIdToCoreEntityId))
            {
                faceOrEdgeIdToCoreEntityId = new Dictionary<int, CoreEntityId>();
                entityIdMaps.Add(partId, faceOrEdgeIdToCoreEntityId);
            }

            // Every face, then every edge, that has a JT id is passed to UpdateGdtAssociations,
            // which links matching annotations to this part's kernel pid.
            foreach (int facePid in inFromKernelPart.GetFacePids())
            {
                int jtId = GetJtEntityId(inFromKernelPart, facePid);
                if (jtId != -1)
                {
                    UpdateGdtAssociations(jtId, inToCadPart.Id, EntityType.Face, associations, faceOrEdgeIdToCoreEntityId, facePid);
                }
            }

            foreach (int edgePid in inFromKernelPart.GetEdgePids())
            {
                int jtId = GetJtEntityId(inFromKernelPart, edgePid);
                if (jtId != -1)
                {
                    UpdateGdtAssociations(jtId, inToCadPart.Id, EntityType.Edge, associations, faceOrEdgeIdToCoreEntityId, edgePid);
                }
            }
        }
    }

    internal static unsafe void SetupSupplementalGeometryAssociations(JtkHierarchy* jtNode)
    {
        Dictionary<string, Dictionary<string, List<GdtAssociationId>>> ownerIdToAssociations = JtPmi.ownerIdToGdtCADIdToAssociationList;
        Dictionary<int, ICadSupplementalGeometry> supplementalGeometry = JtPmi.supplementalGeometry;
        Dictionary<int, ICadGdtAnnotation> pmiIdToGdt = JtPmi.pmiIdToCadDocGdtMap;
        // Without association lists nothing can be resolved, so the method returns silently,
        // whereas the face version logs this case.
        if (ownerIdToAssociations == null)
        {
            return;
        }

        string nodeId = JtOpen.GetJtkId(jtNode);
        string rootId = JtOpen.GetRootIdFromEntityIdString(nodeId);
        if (string.IsNullOrEmpty(rootId))
        {
            JtOpen.logger.Log(LogLevel.Warning, "Couldn't find rootId");
            return;
        }

        Dictionary<string, List<GdtAssociationId>> nodeIdToAssociations = null;
        if (!ownerIdToAssociations.TryGetValue(rootId, out nodeIdToAssociations))
        {
            JtOpen.logger.Log(LogLevel.Warning, "no nodeIdToAssociationList for node: " + nodeId);
            return;
        }

        List<GdtAssociationId> associations = null;
        // When the node has its own association list, only supplemental geometry links are
        // resolved from it, using the shared supplementalGeometry map keyed by association id.
        if (nodeIdToAssociations.TryGetValue(nodeId, out associations))
        {
            foreach (GdtAssociationId association in associations)
            {
                if (association.entityType == EntityType.SupplementalGeometry)
                {
                    ICadSupplementalGeometry geometry = null;
                    if (supplementalGeometry.TryGetValue(association.id, out geometry))
                    {
                        association.gdtAnnotation.AddGdtAssociation(CoreEntityIdFactory.CreateCoreEntityId(geometry));
                    }
                }
            }
        }
        else
        {
            // Otherwise, every list under the root whose key lacks "(" is scanned, and both
            // supplemental geometry links and GDT-to-GDT links are resolved. Ids missing from the
            // lookup maps are skipped.
            foreach (KeyValuePair<string, List<GdtAssociationId>> entry in nodeIdToAssociations)
            {
                if (entry.Key.Contains("("))
                {
                    continue;
                }

                foreach (GdtAssociationId association in entry.Value)
                {
                    if (association.entityType == EntityType.SupplementalGeometry)
                    {
                        ICadSupplementalGeometry geometry = null;
                        if (supplementalGeometry.TryGetValue(association.id, out geometry))
                        {
                            association.gdtAnnotation.AddGdtAssociation(CoreEntityIdFactory.CreateCoreEntityId(geometry));
                        }
                    }
                    else if (association.entityType == EntityType.Gdt)
                    {
                        ICadGdtAnnotation target = null;
                        if (pmiIdToGdt.TryGetValue(association.id, out target))
                        {
                            association.gdtAnnotation.AddGdtAssociation(CoreEntityIdFactory.CreateCoreEntityId(target));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the part geometry as B-rep, as mesh, or as B-rep falling back to mesh.
    /// </summary>
    internal static unsafe IOutputArgs LoadPartGeometry(JtkPart* jtPart, double currentTransformScaleFactor, JtImportOptions importOptions, ref ICadKernel kernel, ICadDocument cadDoc, ref ICadPart newPart, int actionId)
    {
        using (new LogScope(JtOpen.logger, "NewCadPart"))
        {
            // Three modes are accepted: B-rep falling back to mesh, B-rep only, and mesh only. Any
            // other value is logged as Critical and throws.
            ELoadGeometryType loadGeometryType = importOptions.LoadGeometryType;
            if (loadGeometryType == ELoadGeometryType.BrepIfAvailableElseMesh)
            {
                IOutputArgs brepResult = LoadPartBrep(jtPart, importOptions, ref kernel, cadDoc, ref newPart, actionId);
                // The fallback depends on Success alone. A failed B-rep result is discarded, and
                // mesh loading is attempted with the same newPart reference.
                if (brepResult.Success)
                {
                    return brepResult;
                }

                JtOpen.logger.Log(LogLevel.Debug, "Brep failed, trying shape mesh");
                return LoadPartMesh(jtPart, currentTransformScaleFactor, importOptions, cadDoc, ref newPart, actionId);
            }

            if (loadGeometryType == ELoadGeometryType.BrepOnly)
            {
                // In Brep mode the load result is returned as is.
                return LoadPartBrep(jtPart, importOptions, ref kernel, cadDoc, ref newPart, actionId);
            }

            if (loadGeometryType != ELoadGeometryType.MeshOnly)
            {
                string message = "Unsupported LoadGeometryType " + importOptions.LoadGeometryType.ToString();
                JtOpen.logger.Log(LogLevel.Critical, message);
                throw new Exception(message);
            }

            return LoadPartMesh(jtPart, currentTransformScaleFactor, importOptions, cadDoc, ref newPart, actionId);
        }
    }

    internal static unsafe IOutputArgs LoadPart(JtkPart* jtPart, double currentTransformScaleFactor, JtImportOptions importOptions, ref ICadKernel kernel, ICadDocument cadDoc, ref ICadPart newPart, int actionId)
    {
        // When LoadUsingEbom is set, that route is tried first. Only a failed result falls through
        // to the geometry loader chosen by LoadGeometryType.
        if (importOptions.LoadUsingEbom)
        {
            IOutputArgs ebomResult = LoadPartUsingEbom(jtPart, currentTransformScaleFactor, importOptions, ref kernel, cadDoc, ref newPart, actionId);
            if (ebomResult.Success)
            {
                return ebomResult;
            }
        }

        return LoadPartGeometry(jtPart, currentTransformScaleFactor, importOptions, ref kernel, cadDoc, ref newPart, actionId);
    }

    internal static void SetOverrideColor(Dictionary<CadDocBreadCrumbPath, Color4f> breadCrumbToOverrideColor, ICadPartOccurrence partOccurrence, Color4f overrideColor)
    {
        // A null occurrence or color leaves the map unchanged. Otherwise the indexer overwrites
        // any color stored earlier for the same breadcrumb path.
        if (partOccurrence != null && overrideColor != null)
        {
            breadCrumbToOverrideColor[partOccurrence.BreadCrumbPath] = overrideColor;
        }
    }

    /// <summary>
    /// Builds the translation logger, writing to the debug file named by the environment.
    /// </summary>
    internal static TranslationLogger CreateLogger()
    {
        TranslationLoggerBuilder builder = new TranslationLoggerBuilder();
        // The file sink is added only when JTDebugFileName is set and is not "noDebugFile";
        // otherwise the built logger has no debug file.
        string debugFileName = Environment.GetEnvironmentVariable("JTDebugFileName");
        if (!string.IsNullOrEmpty(debugFileName) && !debugFileName.Equals("noDebugFile"))
        {
            builder = builder.File(LogLevel.Debug, debugFileName, false);
        }

        return builder.Build();
    }

    internal static void LogBrepType(LogLevel level)
    {
        JtOpen.logger.Log(level, "JtkBREP");
    }

    internal static void LogShapeType(LogLevel level)
    {
        JtOpen.logger.Log(level, "JtkSHAPE");
    }

    internal static Vector3d ToVector3d(Coords3f p)
    {
        // The float coordinates are widened to double, component by component.
        return new Vector3d(p.x, p.y, p.z);
    }

    /// <summary>
    /// Returns the last vertex of the first primitive group, or null when there is none.
    /// </summary>
    internal static Vector3d GetLastVertex(Primitives primitives)
    {
        // Only the first group is examined, because the method returns during the first pass of
        // this loop. The group's index lists are walked to the end to reach the last list, whose
        // last entry names the vertex.
        foreach (PrimitiveGroup group in primitives.PrimitiveGroups)
        {
            IList<int> lastIndices = null;
            foreach (IList<int> indices in group.VertexIndexData)
            {
                lastIndices = indices;
            }

            int lastIndex = lastIndices[lastIndices.Count - 1];
            return ToVector3d(primitives.GetVertex(lastIndex).ToCoords3f());
        }

        // Reached only when there are no primitive groups.
        return null;
    }

    /// <summary>
    /// Checks whether the last two line segments form a cross of equal, perpendicular arms and returns its center.
    /// </summary>
    internal static unsafe bool TryGetCrossCenter(Primitives primitives, Vector3d centerPtOfX, int* lastVertexIndex)
    {
        // An empty primitive set is rejected first. The last group must then hold lines, and its
        // index lists are walked while keeping the sizes of the last two lists and the last vertex
        // index. That index is written to *lastVertexIndex even if a later check fails.
        if (primitives.PrimitiveGroupCount == 0)
        {
            return false;
        }

        PrimitiveGroup lastGroup = null;
        foreach (PrimitiveGroup group in primitives.PrimitiveGroups)
        {
            lastGroup = group;
        }

        if (lastGroup != null && lastGroup.GroupPrimitiveType != PrimitiveType.Lines)
        {
            return false;
        }

        int lastCount = 0;
        int previousCount = 0;
        foreach (IList<int> indices in lastGroup.VertexIndexData)
        {
            previousCount = lastCount;
            lastCount = indices.Count;
            *lastVertexIndex = indices[lastCount - 1];
        }

        // Each of the last two lists must be a single two-point segment. The four vertices are
        // read as the consecutive indices last-3 to last, so the two segments are expected to be
        // stored back to back.
        if (lastCount == 2 && previousCount == 2 && *lastVertexIndex >= 3)
        {
            Vector3d firstStart = ToVector3d(primitives.GetVertex(*lastVertexIndex - 3).ToCoords3f());
            Vector3d firstEnd = ToVector3d(primitives.GetVertex(*lastVertexIndex - 2).ToCoords3f());
            Vector3d secondStart = ToVector3d(primitives.GetVertex(*lastVertexIndex - 1).ToCoords3f());
            Vector3d secondEnd = ToVector3d(primitives.GetVertex(*lastVertexIndex).ToCoords3f());
            Vector3d first = new Vector3d(firstStart, firstEnd);
            Vector3d second = new Vector3d(secondStart, secondEnd);
            // Segments shorter than 1e-05 are rejected, and the two lengths must agree within the
            // same tolerance.
            if (first.Length() < 1e-05 || second.Length() < 1e-05)
            {
                return false;
            }

            if (Math.Abs(first.Length() - second.Length()) > 1e-05)
            {
                return false;
            }

            // The magnitude of the normalized dot product must be at most 0.0174, so the segments
            // must be close to perpendicular. For example, (2,0,0) and (0,2,0) give 0 and pass.
            double lengthProduct = second.Length() * first.Length();
            if (Math.Abs(first.Dot(second) / lengthProduct) > 0.0174)
            {
                return false;
            }

            // Both midpoints must coincide within 1e-05, and the first midpoint is then copied
            // into centerPtOfX. For example, segments (-1,0,0)-(1,0,0) and (0,-1,0)-(0,1,0) yield
            // the center (0,0,0).
            Vector3d firstMid = firstStart.MidPoint(firstEnd);
            Vector3d secondMid = secondStart.MidPoint(secondEnd);
            if (new Vector3d(firstMid, secondMid).Length() > 1e-05)
            {
                return false;
            }

            centerPtOfX.Set(firstMid);
            return true;
        }

        return false;
    }

    internal static List<ICadGdtOccurrence> GetGdtOccurrences(ICadDagComponent cadDagComponent, ICadGdtAnnotation gdtAnnotation)
    {
        // Every occurrence of the component is searched, and GDT nodes are matched by annotation
        // id. Several occurrences can therefore give several results, and no match gives an empty
        // list.
        List<ICadGdtOccurrence> result = new List<ICadGdtOccurrence>();
        foreach (ICadComponentOccurrence occurrence in cadDagComponent.Occurrences)
        {
            foreach (ICadGdtOccurrence gdtOccurrence in occurrence.GdtNodes)
            {
                if (gdtOccurrence.Gdt.Id == gdtAnnotation.Id)
                {
                    result.Add(gdtOccurrence);
                }
            }
        }

        return result;
    }

    internal static List<ICadSupplementalGeometryOccurrence> GetSupplementalGeometryOccurrences(ICadDagComponent cadDagComponent, ICadSupplementalGeometry suppGeom)
    {
        // Same search as GetGdtOccurrences, matching supplemental geometry nodes by geometry id
        // instead.
        List<ICadSupplementalGeometryOccurrence> result = new List<ICadSupplementalGeometryOccurrence>();
        foreach (ICadComponentOccurrence occurrence in cadDagComponent.Occurrences)
        {
            foreach (ICadSupplementalGeometryOccurrence geometryOccurrence in occurrence.SupplementalGeometryNodes)
            {
                if (geometryOccurrence.SupplementalGeometry.Id == suppGeom.Id)
                {
                    result.Add(geometryOccurrence);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the angle between two vectors in degrees.
    /// </summary>
    internal static float AngleBetween(Vector3d a, Vector3d b)
    {
        double dot = a.Dot(b);
        double lengthA = a.Length();
        // A vector shorter than 1e-06 makes the method return 0 degrees instead of dividing by a
        // near-zero length.
        if (lengthA < 1e-06)
        {
            return 0f;
        }

        double lengthB = b.Length();
        if (lengthB < 1e-06)
        {
            return 0f;
        }

        // Rounding can push the cosine slightly outside [-1, 1], where Math.Acos returns NaN, so
        // the value is clamped first.
        double cosine = dot / (lengthB * lengthA);
        if (cosine > 1d)
        {
            cosine = 1d;
        }
        else if (cosine < -1d)
        {
            cosine = -1d;
        }

        // Math.Atan(1) * 4 is pi, so the factor is 180/pi. For example, (1,0,0) and (0,1,0) give
        // cosine 0 and Acos 1.5708, which is about 90 degrees.
        return (float)(180d / (Math.Atan(1d) * 4d)) * (float)Math.Acos(cosine);
    }

    internal static void CollectParentInstances(ICadInstance instance, ICadDagComponent ownerComponent, ICadDocument cadDocument, List<ICadInstance> parentInstances)
    {
        // The method walks upward. If the instance's parent assembly is not the owner, every
        // product instance that references that parent is added and followed in turn, so a parent
        // placed more than once adds several branches. The recursion stops on reaching the owner.
        ICadAssembly parentAssembly = cadDocument.GetProduct().FindParentAssembly(instance);
        if (parentAssembly.Id != ownerComponent.Id)
        {
            foreach (ICadInstance candidate in cadDocument.GetProduct().Instances)
            {
                if (candidate.ReferencedEntity.Id == parentAssembly.Id)
                {
                    parentInstances.Add(candidate);
                    CollectParentInstances(candidate, ownerComponent, cadDocument, parentInstances);
                }
            }
        }
    }

    internal static Matrix4x4 TransformToOwner(Matrix4x4 transform, ICadInstance instance, ICadDagComponent ownerComponent, ICadDocument cadDocument)
    {
        // The list starts with the given instance and gains its ancestors up to the owner.
        // Reversing it puts the outermost ancestor first.
        List<ICadInstance> instances = new List<ICadInstance>();
        instances.Add(instance);
        CollectParentInstances(instance, ownerComponent, cadDocument, instances);
        Matrix4x4 result = new Matrix4x4();
        result.Set(transform);
        instances.Reverse();
        foreach (ICadInstance current in instances)
        {
            // Starting from a copy of transform, the result is multiplied by each instance's
            // inverse transform in the reversed order.
            result = result.Multiply(current.Transform.Inverse());
        }

        return result;
    }

    internal static string MakePmiId(int pmiCadType, string componentId, int cadId)
    {
        string idText;
        // For ids in parentheses, the text after the last space, up to the closing character, is
        // kept. For example, "(1 2 37)" gives " 37", which int.Parse accepts despite the leading
        // space, so pmiCadType 3 and cadId 8 give "37,3,8". "(37)" uses start 1 and gives "37",
        // and a plain "12" is used whole.
        if (componentId.StartsWith("("))
        {
            int start = Math.Max(1, componentId.LastIndexOf(' '));
            idText = componentId.Substring(start, componentId.Length - 1 - start);
        }
        else
        {
            idText = componentId;
        }

        return int.Parse(idText, CultureInfo.InvariantCulture) + "," + pmiCadType + "," + cadId;
    }

    internal static int ParseTrailingId(string pid)
    {
        // Everything after the last comma is parsed. With no comma, LastIndexOf gives -1, so start
        // is 0 and the whole string is parsed; for example, "37,3,8" gives 8.
        int start = pid.LastIndexOf(',') + 1;
        return int.Parse(pid.Substring(start), CultureInfo.InvariantCulture);
    }

    internal static int ParseGdtId(string gdtId)
    {
        // The id is taken between the last comma and the next "(" after it; for example,
        // "37,3,8(1)" gives 8. Without a "(" after that comma, the whole string is parsed instead.
        int start = gdtId.LastIndexOf(',') + 1;
        int end = gdtId.IndexOf('(', start);
        if (start != -1 && end != -1)
        {
            return int.Parse(gdtId.Substring(start, end - start), CultureInfo.InvariantCulture);
        }

        return int.Parse(gdtId);
    }

    /// <summary>
    /// Rotates a point by theta around the given axis.
    /// </summary>
    internal static Vector3d RotateAboutAxis(Vector3d p, double theta, Vector3d axis)
    {
        Vector3d result = new Vector3d(0d, 0d, 0d);
        // The axis-angle rotation matrix is applied with theta in radians, and the axis is
        // normalized first so that only its direction matters. For example, p (1,0,0), axis
        // (0,0,1) and theta pi/2 give (0,1,0).
        axis.NormalizeInPlace();
        double cos = Math.Cos(theta);
        double sin = Math.Sin(theta);
        double oneMinusCos = 1d - cos;
        result.X += p.X * (axis.X * (axis.X * oneMinusCos) + cos);
        result.X += p.Y * (axis.Y * (axis.X * oneMinusCos) - axis.Z * sin);
        result.X += p.Z * (axis.Y * sin + axis.Z * (axis.X * oneMinusCos));
        result.Y += p.X * (axis.Z * sin + axis.Y * (axis.X * oneMinusCos));
        result.Y += p.Y * (axis.Y * (axis.Y * oneMinusCos) + cos);
        result.Y += p.Z * (axis.Z * (axis.Y * oneMinusCos) - axis.X * sin);
        result.Z += p.X * (axis.Z * (axis.X * oneMinusCos) - axis.Y * sin);
        result.Z += p.Y * (axis.X * sin + axis.Z * (axis.Y * oneMinusCos));
        result.Z += p.Z * (axis.Z * (axis.Z * oneMinusCos) + cos);
        return result;
    }

    internal static unsafe JtkPMIModelView* CreatePmiModelView(JtkUnitHierarchy* jtOwner, ICadDocument cadDoc, INamedView view, GdtInfo jtGdtInfo, std.Block16Bytes10* instanceMap, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
    {
        // The build runs in order: create the model view entity under the owner, set its name and
        // camera, and add clipping planes. The named view is then evaluated against the occurrence
        // sub-tree map, and the shown entities and placements are written using instanceMap.
        JtkPMIModelView* modelView = (JtkPMIModelView*)CreatePmiEntity(JtkEntity.TypeID.JtkPMIMODELVIEW, jtOwner);
        SetViewNameAndCamera(view, modelView);
        AddViewClippingPlanes(jtOwner, view, modelView);
        IEvaluatedNamedView evaluatedView = cadDoc.GetProduct().GenerateEvaluatedNamedView(view, occurrenceIdToSubTreeMap);
        AddViewShownAndPlacements(jtOwner, evaluatedView, modelView, jtGdtInfo, instanceMap);
        return modelView;
    }
}
