/*
 * Holds a part definition: its bodies, slot-indexed lists of shared mesh and b-rep data, its mesh
 * controls, and the colour, box and signature derived from them. Data enters through SetMesh,
 * SetBrepData, TryToReuseExistingSharableMesh and RetessellateIfNeeded. Each of these releases the
 * reference count of the object that occupied the slot before storing the new one. Copies and
 * reuse take a new count, and ClearSharableHeavyPool, which Dispose calls, releases every slot.
 * Faces come from a slot's b-rep when it has any and otherwise from its mesh, with the bodies as a
 * fallback for pid lookup. When slot 0 holds no mesh, GetMesh builds the union of the body meshes
 * anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part definition: its bodies, meshes and b-rep data. Meshes and b-reps are held in slots;
    /// slot 0 holds the original data and a variant key is the index of a slot.
    /// </summary>
    [Serializable]
    public class CadDocPart : CadDocDagComponent, ICadPart
    {
        /// <summary>
        /// The list index is the slot. Growing the list leaves null gaps, and every entry is
        /// released with DecrementRefCount(this) when it is replaced or cleared.
        /// </summary>
        private readonly List<CadDocSharableMeshData> meshSlots = new List<CadDocSharableMeshData>();
        /// <summary>
        /// Indexed in parallel with meshSlots. A slot may hold a mesh without a b-rep or a b-rep
        /// without a mesh, and the two lists can differ in length.
        /// </summary>
        private readonly List<CadDocSharableBrepData> brepSlots = new List<CadDocSharableBrepData>();
        private readonly List<ICadBody> bodies = new List<ICadBody>();
        private readonly Primitives.Primitives primitives = new Primitives.Primitives();
        /// <summary>
        /// Used to make the process key and controls when ReplacePartMesh finds slot 0 empty;
        /// SetMeshControls replaces it by reference.
        /// </summary>
        private MeshControls meshControls = new MeshControls();

        public CadDocPart(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Part;

        public override IDynamicObjectType ObjectType => StandardDynamicObjectTypes.ComponentType;

        public override ICoreFingerprint Fingerprint => new PartFingerprint(Id, Name, GeometricSignature, ActionId, NameIndex, SourceCadIdTrails);

        /// <summary>
        /// Bodies are listed after the children the base class reports.
        /// </summary>
        public override IEnumerable<ICadEntity> Children => base.Children.Concat(bodies);

        public bool HasGeometry { get; set; }

        public BBox BBox { get; set; } = new BBox();

        public Color4f DefaultColor { get; set; } = Color4f.DefaultColor;

        /// <summary>
        /// The colour most bodies show, or for a part without bodies the colour of most coloured
        /// mesh faces; the default colour when nothing carries a colour.
        /// </summary>
        public Color4f DominantColor
        {
            get
            {
                // A majority vote keyed by the packed colour value. Ties go to the group met
                // first, because OrderByDescending keeps the original order. Example: bodies red,
                // blue, red give red.
                if (bodies.Count > 0)
                    return bodies.GroupBy(b => b.DominantColor.ToUint32()).OrderByDescending(g => g.Count()).First().First().DominantColor;
                // No bodies exist here, so GetMesh returns only slot 0's mesh or null.
                var colored = GetMesh()?.TriStripFaceList.Where(f => f.HasColorAttribute && f.Color != null).ToList();
                if (colored == null || colored.Count == 0)
                    return DefaultColor;
                return colored.GroupBy(f => f.Color.ToUint32()).OrderByDescending(g => g.Count()).First().First().Color;
            }
        }

        #region Bodies

        /// <summary>
        /// This document keeps no replaceable bodies.
        /// </summary>
        public IEnumerable<ICadModifiableBody> ModifiableBodies => Enumerable.Empty<ICadModifiableBody>();

        public int ModifiableBodiesCount => 0;

        public IEnumerable<ICadBody> Bodies => bodies;

        public int BodiesCount => bodies.Count;

        /// <summary>
        /// The face pids of the new body are moved above those of the bodies already added.
        /// </summary>
        public ICadBody AddNamedBody(PartMesh bodyMesh, string bodyName)
        {
            // Collects the highest face pid of each body mesh that has faces.
            var highestPids = bodies.Select(b => b.GetMesh()).Where(m => m != null && m.FaceCount > 0).Select(m => m.GetHighestFacePid()).ToList();
            // Example: existing bodies with highest pids 12 and 30 make the new mesh renumbered
            // from 31. The first body, or a null mesh, is added unchanged.
            if (highestPids.Count > 0 && bodyMesh != null)
                bodyMesh.RenumberFacePids(highestPids.Max() + 1);
            return AddNamedBodyWithoutFacePidOffsets(bodyMesh, bodyName);
        }

        public ICadBody AddNamedBodyWithoutFacePidOffsets(PartMesh bodyMesh, string bodyName)
        {
            // The body takes the part's current ActionId.
            var body = new CadDocBody(this, bodyName, bodyMesh) { ActionId = ActionId };
            bodies.Add(body);
            // HasGeometry becomes true even when the body's mesh is null.
            HasGeometry = true;
            return body;
        }

        /// <summary>
        /// The union of the body meshes becomes the part mesh; box and signature follow from it.
        /// </summary>
        public void BuildPartSignatureFromBodies()
        {
            // Null when no body has a mesh; the part is then left unchanged.
            var union = UnionOfBodyMeshes();
            if (union == null)
                return;

            // Goes through SetMesh, so the mesh previously in slot 0 is released.
            ReplacePartMesh(union);
            BBox.Set(union.GetBBox());
            // The first vertex is used as the point on the surface; an empty mesh gives the
            // origin.
            var pointOn = union.PositionList.Count == 0 ? new Vector3d() : new Vector3d(union.PositionList[0].x, union.PositionList[0].y, union.PositionList[0].z);
            // BBox is set on the line above, so the centre used here is that of the union.
            GeometricSignature = new CadGeometricSignature(union.GetSurfaceArea(), BBox.Center(), pointOn);
        }

        private PartMesh UnionOfBodyMeshes()
        {
            var meshes = bodies.Select(b => b.GetMesh()).Where(m => m != null).ToList();
            if (meshes.Count == 0)
                return null;
            // The union takes the type of the first mesh; later meshes are appended whatever their
            // type.
            var union = new PartMesh { PartMeshType = meshes[0].PartMeshType };
            foreach (var mesh in meshes)
                union.Append(mesh);
            return union;
        }

        public ICadBody BodyByName(string name)
        {
            // The first matching body in the order the bodies were added.
            return bodies.FirstOrDefault(b => b.MatchesName(name));
        }

        public IEnumerable<ICadFace> GetBodyFaces() => bodies.SelectMany(b => b.GetFaces());

        /// <summary>
        /// Bodies are dropped; their faces are not moved to the part.
        /// </summary>
        public void CollapseBodiesToPart()
        {
            // No reference counts change here. If slot 0 held no mesh, GetMesh returns null
            // afterwards, because its result came only from the bodies.
            bodies.Clear();
        }

        public Color4f GetFaceColor(TriStripFace face)
        {
            // A face with its own colour keeps it, without searching the bodies.
            if (face.HasColorAttribute && face.Color != null)
                return face.Color;
            // Searches each body's face list in turn; the first body containing the face gives its
            // dominant colour.
            var owningBody = bodies.FirstOrDefault(b => b.GetMesh() != null && b.GetMesh().TriStripFaceList.Contains(face));
            return owningBody?.DominantColor ?? DefaultColor;
        }

        #endregion Bodies

        #region Slots

        private static T AtSlot<T>(List<T> slots, int slotIndex) where T : class
        {
            // Any index out of range, including a negative one, gives null instead of throwing.
            return slotIndex >= 0 && slotIndex < slots.Count ? slots[slotIndex] : null;
        }

        private static void PutInSlot<T>(List<T> slots, int slotIndex, T data) where T : CadDocSharableHeavyData
        {
            // Grows the list with nulls. Example: a list of one entry and index 3 gets three nulls
            // added, then slot 3 is filled and slots 1 and 2 stay empty.
            while (slots.Count <= slotIndex)
                slots.Add(null);
            slots[slotIndex] = data;
        }

        private void DecrementSlot(int slotIndex)
        {
            // Releases both the mesh and the b-rep of the slot but leaves the entries in the
            // lists.
            AtSlot(meshSlots, slotIndex)?.DecrementRefCount(this);
            AtSlot(brepSlots, slotIndex)?.DecrementRefCount(this);
        }

        public ICadSharableBrepData SetBrepData(byte[] brepData, int dataSize, string processKey)
        {
            return SetBrepData(brepData, dataSize, processKey, 0);
        }

        public ICadSharableBrepData SetBrepData(byte[] brepData, int dataSize, string processKey, int slotIndex)
        {
            var brep = new CadDocSharableBrepData(this, processKey, brepData, dataSize);
            // The previous occupant is released before the new b-rep, built with this part as
            // owner, takes the slot.
            AtSlot(brepSlots, slotIndex)?.DecrementRefCount(this);
            PutInSlot(brepSlots, slotIndex, brep);
            HasGeometry = true;
            return brep;
        }

        public void GetBrepData(out byte[] outBrepData, out int dataSize)
        {
            // Only slot 0 is read here.
            var brep = AtSlot(brepSlots, 0);
            if (brep == null)
            {
                // With no b-rep, an empty array and a size of 0 are returned.
                outBrepData = new byte[0];
                dataSize = 0;
                return;
            }
            brep.GetBrepData(out outBrepData, out dataSize);
        }

        public ICadSharableMeshData SetMesh(string processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey)
        {
            return SetMesh(processKey, mesh, meshControls, timeStamp, isDoubleSided, sourceBrepVariantKey, 0);
        }

        public ICadSharableMeshData SetMesh(string processKey, PartMesh mesh, MeshControls meshControls, uint timeStamp, bool isDoubleSided, int sourceBrepVariantKey, int meshIndex)
        {
            var sharableMesh = new CadDocSharableMeshData(this, processKey, mesh, meshControls, timeStamp, isDoubleSided, sourceBrepVariantKey);
            // Same order as for b-reps: release the old mesh, then store the new one.
            AtSlot(meshSlots, meshIndex)?.DecrementRefCount(this);
            PutInSlot(meshSlots, meshIndex, sharableMesh);
            HasGeometry = true;
            return sharableMesh;
        }

        /// <summary>
        /// The mesh in slot 0; for a part that has only bodies, the union of the body meshes.
        /// </summary>
        public PartMesh GetMesh()
        {
            // When slot 0 is empty, a new union object is built on every call.
            return AtSlot(meshSlots, 0)?.GetMesh() ?? UnionOfBodyMeshes();
        }

        public Primitives.Primitives GetPrimitives() => primitives;

        /// <summary>
        /// Counts filled slots, whereas GetNumberOfSharableMeshIndices counts all slots, empty ones
        /// included.
        /// </summary>
        public int NumberOfMeshes => meshSlots.Count(m => m != null);

        public ICadSharableMeshData GetSharableMesh() => AtSlot(meshSlots, 0);

        public ICadSharableBrepData GetBrep() => AtSlot(brepSlots, 0);

        public ICadSharableMeshData FindMesh(int inputSlot) => AtSlot(meshSlots, inputSlot);

        public ICadSharableBrepData FindBrep(int inputSlot) => AtSlot(brepSlots, inputSlot);

        public int FindVariantSlotIndex(int brepId)
        {
            int index = brepSlots.FindIndex(b => b != null && b.Id == brepId);
            // An unknown b-rep id maps to 0, the original slot. Example: id 7 in slot 2 gives 2,
            // while an absent id gives 0.
            return index < 0 ? 0 : index;
        }

        public string GetProcessKey(int slotIndex)
        {
            // The mesh's process key is preferred; the b-rep's key is used only when the slot has
            // no mesh.
            return AtSlot(meshSlots, slotIndex)?.ProcessKey ?? AtSlot(brepSlots, slotIndex)?.ProcessKey;
        }

        /// <summary>
        /// Replaces the mesh in slot 0, keeping the process key and controls of the one replaced.
        /// </summary>
        public void ReplacePartMesh(PartMesh partMesh)
        {
            var current = AtSlot(meshSlots, 0);
            // With slot 0 empty, the key comes from the part's controls and the box size, or 0 for
            // an empty box. The time stamp and source variant are 0 and the mesh is single-sided.
            SetMesh(current?.ProcessKey ?? meshControls.MakeProcessKey(BBox.IsEmpty() ? 0 : BBox.Size()), partMesh,
                    current?.GetMeshControls() ?? meshControls, current?.TimeStamp ?? 0, current?.IsDoubleSided ?? false, current?.SourceBrepVariantKey ?? 0);
        }

        public void RevertToOriginalMesh(int variantKey)
        {
            // Slot 0 is never cleared; a key of 0 or below only resets ActiveVariantKey.
            if (variantKey > 0)
            {
                DecrementSlot(variantKey);
                // Each list is checked separately because the mesh and b-rep lists can differ in
                // length.
                if (variantKey < meshSlots.Count)
                    meshSlots[variantKey] = null;
                if (variantKey < brepSlots.Count)
                    brepSlots[variantKey] = null;
            }
            ActiveVariantKey = 0;
        }

        public void RevertToOriginalMesh(ICadKernel cadKernel, int sourceVariantKey)
        {
            // Only the active variant changes; no slot is touched.
            ActiveVariantKey = 0;
        }

        public void RevertTessellation(int sourceVariantKey, int targetVariantKey)
        {
            // Only the active variant is switched to the source; no mesh data changes.
            ActiveVariantKey = sourceVariantKey;
        }

        public void DecrementMeshRefCount(int variantKey)
        {
            // Releases both the mesh and the b-rep of the slot, as DecrementBrepRefCount does too.
            DecrementSlot(variantKey);
        }

        public void DecrementBrepRefCount(int variantKey)
        {
            DecrementSlot(variantKey);
        }

        public void ResolveOccurrencesSharables()
        {
            // Both lists are visited and empty slots skipped. An object shared by two slots is
            // resolved once for each slot.
            foreach (var data in meshSlots.Cast<CadDocSharableHeavyData>().Concat(brepSlots).Where(d => d != null))
                data.ResolveBreadcrumbs(OwnerCadDoc);
        }

        public void ClearSharableHeavyPool()
        {
            // Runs up to the length of the longer list. After the lists are emptied, every slot
            // lookup returns null.
            for (int slot = 0; slot < System.Math.Max(meshSlots.Count, brepSlots.Count); slot++)
                DecrementSlot(slot);
            meshSlots.Clear();
            brepSlots.Clear();
        }

        public int GetSharableHeavyPoolMeshTotal() => meshSlots.Count(m => m != null);

        public IEnumerable<ICadSharableBrepData> GetSharableBrepsForAllVariants() => brepSlots.Where(b => b != null).ToList();

        public IEnumerable<ICadSharableMeshData> GetSharableMeshesForAllVariants() => meshSlots.Where(m => m != null).ToList();

        /// <summary>
        /// Meshes here carry no system-defined or user-defined variant flag, so there is nothing to
        /// flip.
        /// </summary>
        public void FlipVariantZeroSystemDefinedToUserDefined()
        {
        }

        public ICadSharableMeshData FindSharableMeshByOwner(int slotIndex) => AtSlot(meshSlots, slotIndex);

        public ICadSharableBrepData FindSharableBrepByProcessKey(int slotIndex, string processKey)
        {
            var brep = AtSlot(brepSlots, slotIndex);
            // Returns the b-rep only when both the slot and the process key match.
            return brep != null && brep.ProcessKey == processKey ? brep : null;
        }

        public int GetNumberOfSharableMeshIndices() => meshSlots.Count;

        public bool HasExistingMeshWithSameProcessKey(int slotIndex, string processKey)
        {
            // For a null key, an empty slot also counts as a match, because both sides are null.
            return AtSlot(meshSlots, slotIndex)?.ProcessKey == processKey;
        }

        public bool HasExistingMeshWithSameProcessKey(string processKey)
        {
            return HasExistingMeshWithSameProcessKey(0, processKey);
        }

        /// <summary>
        /// A mesh with the process key in another slot is shared into the given slot.
        /// </summary>
        public bool TryToReuseExistingSharableMesh(int slotIndex, string processKey)
        {
            // When the slot already holds that key, nothing changes and no count is taken.
            if (HasExistingMeshWithSameProcessKey(slotIndex, processKey))
                return true;
            // The first slot in index order whose mesh has the key.
            var existing = meshSlots.FirstOrDefault(m => m != null && m.ProcessKey == processKey);
            if (existing == null)
                return false;
            // The new count is taken before the old occupant is released, so the same object is
            // stored in both slots.
            existing.IncrementRefCount(this);
            AtSlot(meshSlots, slotIndex)?.DecrementRefCount(this);
            PutInSlot(meshSlots, slotIndex, existing);
            return true;
        }

        /// <summary>
        /// A kernel part made from the b-rep bytes of the slot, or null when the slot holds none.
        /// </summary>
        public IKernelPart NewSourceBrep(int slotIndex, ICadKernel cadKernel)
        {
            var brep = AtSlot(brepSlots, slotIndex);
            if (brep == null)
                return null;
            brep.GetBrepData(out byte[] data, out int size);
            // The slot's bytes go to the kernel's factory in binary format.
            return cadKernel.GetFactory().CreateKernelPart(cadKernel, data, size, EParasolidFormatType.Binary);
        }

        public IKernelPart NewSourceBrep(ICadKernel cadKernel)
        {
            return NewSourceBrep(0, cadKernel);
        }

        /// <summary>
        /// Tessellates the kernel part into the mesh slot unless that slot already holds a mesh made
        /// with the same process key.
        /// </summary>
        public IOutputArgs RetessellateIfNeeded(IKernelPart brep, string brepProcessKey, int meshIndex, MeshControls meshSettings, int sourceBrepVariant)
        {
            // The key joins the b-rep's key with the controls' key for the box size. Example: "B"
            // and "M" give "BM".
            string processKey = brepProcessKey + meshSettings.MakeProcessKey(BBox.IsEmpty() ? 0 : BBox.Size());
            // An existing mesh with the same key counts as success, and no tessellation runs.
            if (HasExistingMeshWithSameProcessKey(meshIndex, processKey))
                return new CoreOutputArgs { Success = true };

            var mesh = new PartMesh();
            var result = brep.Tessellate(meshSettings, ref mesh, out uint timeStamp, out bool isDoubleSided);
            // A null result is treated as success. A failed tessellation leaves the slot unchanged
            // and returns the failure.
            if (result == null || result.Success)
                SetMesh(processKey, mesh, meshSettings, timeStamp, isDoubleSided, sourceBrepVariant, meshIndex);
            return result ?? new CoreOutputArgs { Success = true };
        }

        #endregion Slots

        #region Faces

        public IEnumerable<ICadFace> GetFaces() => GetFaces(0);

        /// <summary>
        /// The b-rep faces of the slot, or the visualisation faces of its mesh when there are none.
        /// </summary>
        public IEnumerable<ICadFace> GetFaces(int inputSlot)
        {
            var brep = AtSlot(brepSlots, inputSlot);
            // A b-rep with no faces falls through to the mesh of the same slot.
            if (brep != null && brep.FaceCount > 0)
                return brep.GetFaces();
            return AtSlot(meshSlots, inputSlot)?.GetFaces() ?? Enumerable.Empty<ICadFace>();
        }

        public IList<ICadFace> FacesByFingerprint(ICoreFingerprint faceFingerprint, int variantSlot)
        {
            // Equals is called on the given fingerprint, and each face's fingerprint is built anew
            // during the scan.
            return GetFaces(variantSlot).Where(f => faceFingerprint.Equals(f.Fingerprint)).ToList();
        }

        public EdgeCurve FindEdgeByPid(int edgePid) => GetMesh()?.FindEdgeByPid(edgePid);

        public ICadFace FindFaceByPid(int facePid) => FindFaceByPid(facePid, 0);

        public ICadFace FindFaceByPid(int facePid, int variantSlot)
        {
            // Bodies are searched only when the slot has no face with that pid; the first body
            // with a match wins.
            return GetFaces(variantSlot).FirstOrDefault(f => f.FacePid == facePid)
                   ?? bodies.Select(b => b.FindFaceByPid(facePid)).FirstOrDefault(f => f != null);
        }

        public ICadFace FindBrepFaceByPid(int facePid) => AtSlot(brepSlots, 0)?.FindFaceByPid(facePid);

        /// <summary>
        /// Counts the faces of GetMesh, which is the body union when slot 0 is empty.
        /// </summary>
        public int CurrentFaceCount => GetMesh()?.FaceCount ?? 0;

        /// <summary>
        /// No operator edits polygons in this document, so none are user-defined.
        /// </summary>
        public int CountUserDefinedPolygons() => 0;

        public int CountPolygons() => CadDocSharableMeshData.CountTriangles(GetMesh());

        public override int NumberOfPolygons => CountPolygons();

        /// <summary>
        /// Characteristic data per face is not kept in this document.
        /// </summary>
        public bool HasPerFaceCharacteristics() => false;

        /// <summary>
        /// Gives every face of the mesh in slot 0 a pid of its own (1, 2, ...) and builds its
        /// visualisation faces; body faces are built again too.
        /// </summary>
        public void BuildVizSignatures()
        {
            var mesh = GetSharableMesh()?.GetMesh();
            if (mesh != null)
            {
                // Pids overwrite whatever was there. Example: three faces get 1, 2, 3. Meshes in
                // other slots keep their pids.
                for (int i = 0; i < mesh.TriStripFaceList.Count; i++)
                    mesh.TriStripFaceList[i].FacePid = i + 1;
            }
            BuildVizSignaturesLeaveFacePids();
        }

        public void BuildVizSignaturesLeaveFacePids()
        {
            // Every filled slot is populated; a mesh shared by two slots is populated twice.
            foreach (var mesh in meshSlots.Where(m => m != null))
                mesh.PopulateVizFaceData(this);
            // Setting each body's own mesh again has the body rebuild its faces.
            foreach (var body in bodies)
                body.SetMesh(body.GetMesh());
        }

        #endregion Faces

        #region Occurrences

        public IEnumerable<ICadComponentOccurrence> PartOccurrences => Occurrences;

        public int PartOccurrenceCount => PartOccurrences.Count();

        public bool IsPartActuallyABody { get; set; }

        /// <summary>
        /// The occurrences placing the part now are marked deleted.
        /// </summary>
        public void QuarantineDudPart()
        {
            // Only occurrences of type CadDocComponentOccurrence are marked; others are left as
            // they are.
            foreach (var occurrence in Occurrences.OfType<CadDocComponentOccurrence>())
                occurrence.IsSelfDeleted = true;
        }

        /// <summary>
        /// True for a part with no occurrences, since All holds on an empty sequence.
        /// </summary>
        public bool AreAllOccurrencesDeleted => Occurrences.All(o => o.IsDeleted);

        #endregion Occurrences

        #region IMeshControls

        public void SetMeshControls(MeshControls meshSettings)
        {
            // Stored by reference. It changes the default key and controls of later
            // ReplacePartMesh calls, but not meshes already stored.
            meshControls = meshSettings;
        }

        public MeshControls GetMeshControls() => meshControls;

        #endregion IMeshControls

        #region Copy

        /// <summary>
        /// A new part in the given document with a copy of the definition; meshes and b-reps are
        /// shared. With copyAll the annotations, supplemental geometry and views are copied too.
        /// </summary>
        public ICadPart DeepCopy(ICadDocument ownerDocument, bool keepOriginalId, string newName, string newPublishedName, int newActionId, bool keepOriginalSupplementalGeometryIds, bool copyAll)
        {
            // Passing null lets the product choose the id; keepOriginalId reuses this part's id.
            var copy = (CadDocPart)ownerDocument.GetProduct().CreateCadPart(keepOriginalId ? Id : (int?)null);
            copy.Name = newName;
            copy.ResetPublishedName(newPublishedName);
            copy.ActionId = newActionId;
            // Slot data is shared with a new count, not copied.
            CopyDefinitionTo(copy);
            foreach (var body in bodies)
                copy.AddNamedBodyWithoutFacePidOffsets(body.GetMesh()?.Copy(), body.Name);

            if (copyAll)
            {
                // Annotations get the copy as their new owner.
                foreach (var gdt in GdtAnnotations)
                    copy.AddGdt(gdt.DeepCopy(copy));
                foreach (var sup in SupplementalGeometry)
                    copy.AddGeometry(sup.DeepCopy(copy, keepOriginalSupplementalGeometryIds));
                foreach (var view in Views)
                    copy.AddView(view.DeepCopy(ownerDocument, copy));
            }
            return copy;
        }

        /// <summary>
        /// The same part (id, name, data and children) in another document; it is not registered
        /// with that document's product.
        /// </summary>
        public ICadPart ShallowCopy(ICadDocument ownerDocument)
        {
            var copy = new CadDocPart(ownerDocument, Id) { Name = Name, ActionId = ActionId };
            copy.ResetPublishedName(PublishedName);
            CopyDefinitionTo(copy);
            // The copy holds the same body objects, not copies.
            copy.bodies.AddRange(bodies);
            // The same annotation, geometry and view objects are added without copying.
            foreach (var gdt in GdtAnnotations)
                copy.AddGdt(gdt);
            foreach (var sup in SupplementalGeometry)
                copy.AddGeometry(sup);
            foreach (var view in Views)
                copy.AddView(view);
            return copy;
        }

        private void CopyDefinitionTo(CadDocPart copy)
        {
            copy.GeometricSignature = new CadGeometricSignature(GeometricSignature);
            copy.HasGeometry = HasGeometry;
            copy.BBox.Set(BBox);
            copy.DefaultColor = DefaultColor;
            copy.Layer = Layer;
            copy.IsPartActuallyABody = IsPartActuallyABody;
            // The copy shares the same controls object.
            copy.meshControls = meshControls;
            foreach (var trail in SourceCadIdTrails)
                copy.AddSourceCadIdTrail(trail);
            for (int slot = 0; slot < meshSlots.Count; slot++)
            {
                // Each part holds its own count for a shared slot, so either part releasing its
                // slots leaves the other's count in place.
                meshSlots[slot]?.IncrementRefCount(copy);
                // Empty slots are copied as null, so slot indices stay aligned with the source.
                PutInSlot(copy.meshSlots, slot, meshSlots[slot]);
            }
            for (int slot = 0; slot < brepSlots.Count; slot++)
            {
                brepSlots[slot]?.IncrementRefCount(copy);
                PutInSlot(copy.brepSlots, slot, brepSlots[slot]);
            }
            copy.CopyImportedAttributesFromComponent(this);
        }

        #endregion Copy

        protected override BBox CalculateContentBoundingBox(bool geometryOnly)
        {
            var box = new BBox();
            // The stored box is preferred; the mesh's box is used only when the stored box is
            // empty.
            if (!BBox.IsEmpty())
                box.Set(BBox);
            else if (GetMesh() != null)
                box.Set(GetMesh().GetBBox());
            return box;
        }

        /// <summary>
        /// Lets go of the meshes and b-reps.
        /// </summary>
        public void Dispose()
        {
            // Only the slots are released; bodies and primitives stay as they are.
            ClearSharableHeavyPool();
        }
    }
}
