/*
 * Holds a CAD document's component definitions (parts, assemblies, instances) and derives an
 * occurrence tree from them, then answers lookups over both by id, name, fingerprint and core
 * entity id. Definitions live in flat lists. RebuildOccurrenceTree walks from the root assembly
 * and refills the component and child occurrence lists, reusing ids through a map keyed by tree
 * position so that occurrence state survives a rebuild. Adding or removing parts, assemblies and
 * instances does not touch the tree, so callers rebuild (or call Purge, which rebuilds) before
 * occurrence lookups reflect the change. Most collection properties build a fresh list on every
 * read. User views, animations, queries, text heights and planning data are kept alongside.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The product of a CAD document: the parts, assemblies and instances, the occurrence tree
    /// built from them, user views and queries, and the lookups by id, name, fingerprint and core
    /// entity id. Ids are handed out by the owning document.
    /// </summary>
    [Serializable]
    public class CadProduct : ICadProduct
    {
        /// <summary>
        /// The owning document: it supplies the workspace and new ids (AllocateNewId), and it is
        /// passed to every entity this class creates.
        /// </summary>
        private readonly CadDocument document;
        /// <summary>
        /// The definition lists are flat and keep insertion order; the Add methods skip an item
        /// already present, so each list holds an entity at most once.
        /// </summary>
        private readonly List<ICadPart> parts = new List<ICadPart>();
        private readonly List<ICadAssembly> assemblies = new List<ICadAssembly>();
        private readonly List<ICadInstance> instances = new List<ICadInstance>();
        /// <summary>
        /// Views created by users, kept apart from the views that components own; Views lists these
        /// first.
        /// </summary>
        private readonly List<INamedView> userDefinedViews = new List<INamedView>();
        private readonly List<QueryInfo> queries = new List<QueryInfo>();
        /// <summary>
        /// The last warning for each query id; emptied by ResetAllQueryRefreshWarnings and Clear.
        /// </summary>
        private readonly Dictionary<int, string> queryWarnings = new Dictionary<int, string>();
        /// <summary>
        /// Text height in meters for each importing action id; read by GdtTextHeightInMeters and
        /// RootTextHeightInMeters.
        /// </summary>
        private readonly Dictionary<int, float> gdtTextHeights = new Dictionary<int, float>();
        /// <summary>
        /// Format for each action id; a later association for the same action replaces the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<int, FormatId> actionIdToFormatId = new Dictionary<int, FormatId>();
        /// <summary>
        /// Component occurrences of the current tree, root first, in the depth-first order in which
        /// BuildBelow creates them; RebuildOccurrenceTree replaces the whole list.
        /// </summary>
        private readonly List<ICadComponentOccurrence> componentOccurrences = new List<ICadComponentOccurrence>();
        /// <summary>
        /// Occurrences of annotations, supplemental geometry, views and bodies, plus any that
        /// AddGdt or AddBody add between rebuilds.
        /// </summary>
        private readonly List<ICadChildOccurrence> childOccurrences = new List<ICadChildOccurrence>();
        // Occurrence ids by tree position, so an occurrence keeps its id when the tree is rebuilt.
        private Dictionary<string, int> occurrenceIdsByPath = new Dictionary<string, int>();
        /// <summary>
        /// Position of each part, assembly or instance among entities of the same kind and name;
        /// null until RebuildFastNameIndex runs, and again after ClearFastNameIndex or Clear.
        /// </summary>
        private Dictionary<ICadDagBase, int> fastNameIndex;
        /// <summary>
        /// Set only by RebuildOccurrenceTree and nulled by Clear; it is null whenever there is no
        /// root assembly at rebuild time.
        /// </summary>
        private CadDocAssemblyOccurrence rootOccurrence;
        /// <summary>
        /// Backing field for RootAssembly; ShallowCopy assigns it directly and skips the setter's
        /// AddAssembly, because the assemblies list is copied as well.
        /// </summary>
        private ICadAssembly rootAssembly;

        public CadProduct(CadDocument document)
        {
            this.document = document;
        }

        #region Events

        /// <summary>
        /// Raised by RebuildOccurrenceTree for each newly allocated occurrence id, after the whole
        /// tree is built.
        /// </summary>
        public event EventHandler<EntityIdEventArgs> OccurrenceAdded;

        /// <summary>
        /// Raised by RebuildOccurrenceTree for each former component occurrence whose id is no
        /// longer in the tree.
        /// </summary>
        public event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;

        /// <summary>
        /// Raised at the end of every rebuild, even when there is no root assembly.
        /// </summary>
        public event EventHandler<EventArgs> RootOccurrenceCreated;

        /// <summary>
        /// Raised by AddPart, AddAssembly and AddInstance only when the entity was not already
        /// listed.
        /// </summary>
        public event EventHandler<EntityIdEventArgs> DagEntityAdded;

        /// <summary>
        /// Raised by the Remove methods only when the entity was actually in its list.
        /// </summary>
        public event EventHandler<EntityIdEventArgs> DagEntityRemoved;

        #endregion Events

        #region Entities

        /// <summary>
        /// Every entity of the product: definitions, their children, user views and occurrences.
        /// The workspace is not one of them.
        /// </summary>
        public IEnumerable<ICadEntity> AllEntities => AllEntitiesExceptOccurrences.Concat(componentOccurrences).Concat(childOccurrences).ToList();

        /// <summary>
        /// Definitions, instances, their children, and the user views that no component holds;
        /// every read builds the list again, so callers that loop should keep the result.
        /// </summary>
        public IEnumerable<ICadEntity> AllEntitiesExceptOccurrences
        {
            get
            {
                // Components is materialised once here because it is enumerated several times
                // below.
                var components = Components.ToList();
                return components.Cast<ICadEntity>()
                                 .Concat(instances)
                                 .Concat(components.SelectMany(ChildrenOf))
                                 .Concat(userDefinedViews.Where(v => !components.SelectMany(c => c.Views).Contains(v)))
                                 .ToList();
            }
        }

        /// <summary>
        /// Children of one component: a CadDocDagComponent supplies its own Children list, and any
        /// other implementation is assembled from its annotations, overlay text boxes, supplemental
        /// geometry and views, plus bodies for parts.
        /// </summary>
        private static IEnumerable<ICadEntity> ChildrenOf(ICadDagComponent component)
        {
            if (component is CadDocDagComponent own)
                return own.Children;
            IEnumerable<ICadEntity> children = component.GdtAnnotations.Cast<ICadEntity>().Concat(component.OverlayTextBoxes).Concat(component.SupplementalGeometry).Concat(component.Views);
            return component is ICadPart part ? children.Concat(part.Bodies) : children;
        }

        /// <summary>
        /// The workspace is checked first because AllEntities does not include it; otherwise this
        /// is a linear scan over a freshly built list, and it returns null when nothing matches.
        /// </summary>
        public ICadEntity EntityById(int entityId)
        {
            if (document.Workspace.Id == entityId)
                return document.Workspace;
            return AllEntities.FirstOrDefault(e => e.Id == entityId);
        }

        public ICadEntity Workspace => document.Workspace;

        /// <summary>
        /// The action id must match exactly, while the type is tested against a flag mask: an
        /// entity qualifies when its type shares any bit with entityTypeFlags, so combined flags
        /// select several kinds at once. The workspace is included.
        /// </summary>
        public IEnumerable<ICadEntity> EntitiesByActionId(int actionId, EntityType entityTypeFlags)
        {
            return new[] { document.Workspace }.Concat(AllEntities)
                                               .Where(e => e.ActionId == actionId && (e.TypeOfEntity & entityTypeFlags) != 0)
                                               .ToList();
        }

        /// <summary>
        /// Throws when more than one entity of the product carries the id.
        /// </summary>
        public void CheckForUniqueId(int entityId)
        {
            // The workspace is counted too; zero or one use passes silently, so an unknown id is
            // not an error.
            int count = new[] { document.Workspace }.Concat(AllEntities).Count(e => e.Id == entityId);
            if (count > 1)
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Entity id {0} is used {1} times.", entityId, count));
        }

        #endregion Entities

        #region Parts, assemblies, instances

        public IEnumerable<ICadPart> Parts => parts;

        public int PartCount => parts.Count;

        /// <summary>
        /// A part already listed is ignored and raises no event. Ownership is set before the part
        /// is listed and announced, so listeners see it owned by this document. The occurrence tree
        /// is not rebuilt.
        /// </summary>
        public void AddPart(ICadPart part)
        {
            if (parts.Contains(part))
                return;
            part.SetOwnerCadDocNoUpdate(document);
            parts.Add(part);
            DagEntityAdded?.Invoke(this, new EntityIdEventArgs(part.Id));
        }

        public void RemovePart(ICadPart part)
        {
            // The event fires only if the part was listed. Instances that reference the part are
            // left as they are, and its occurrences stay until the next rebuild.
            if (parts.Remove(part))
                DagEntityRemoved?.Invoke(this, new EntityIdEventArgs(part.Id));
        }

        public IEnumerable<ICadAssembly> Assemblies => assemblies;

        public int AssemblyCount => assemblies.Count;

        /// <summary>
        /// Same rules as AddPart: no duplicate, ownership set first, then the event.
        /// </summary>
        public void AddAssembly(ICadAssembly assembly)
        {
            if (assemblies.Contains(assembly))
                return;
            assembly.SetOwnerCadDocNoUpdate(document);
            assemblies.Add(assembly);
            DagEntityAdded?.Invoke(this, new EntityIdEventArgs(assembly.Id));
        }

        /// <summary>
        /// The root assembly is cleared whenever it is the one passed, even if it was not in the
        /// list; the root occurrence remains until RebuildOccurrenceTree runs.
        /// </summary>
        public void RemoveAssembly(ICadAssembly assembly)
        {
            if (assemblies.Remove(assembly))
                DagEntityRemoved?.Invoke(this, new EntityIdEventArgs(assembly.Id));
            if (ReferenceEquals(rootAssembly, assembly))
                rootAssembly = null;
        }

        public IEnumerable<ICadInstance> Instances => instances;

        /// <summary>
        /// A lazy filter over the live list, not a copy: it reflects later changes and must not be
        /// enumerated while instances is being modified.
        /// </summary>
        public IEnumerable<ICadInstance> InstancesNotDeleted => instances.Where(i => !i.IsDeleted);

        public int InstanceCount => instances.Count;

        /// <summary>
        /// Same pattern as AddPart.
        /// </summary>
        public void AddInstance(ICadInstance instance)
        {
            if (instances.Contains(instance))
                return;
            instance.SetOwnerCadDocNoUpdate(document);
            instances.Add(instance);
            DagEntityAdded?.Invoke(this, new EntityIdEventArgs(instance.Id));
        }

        /// <summary>
        /// Removes the instance only from the product's list; it stays in any assembly that holds
        /// it, and RemoveComponentsAndDanglingInstances and Purge take it out of those as well.
        /// </summary>
        public void RemoveInstance(ICadInstance instance)
        {
            if (instances.Remove(instance))
                DagEntityRemoved?.Invoke(this, new EntityIdEventArgs(instance.Id));
        }

        /// <summary>
        /// Removes the components and every instance that references one of them.
        /// </summary>
        public void RemoveComponentsAndDanglingInstances(HashSet<int> componentIds)
        {
            // Each query is copied with ToList before removal, since removing from the list being
            // enumerated would throw.
            foreach (var part in parts.Where(p => componentIds.Contains(p.Id)).ToList())
                RemovePart(part);
            foreach (var assembly in assemblies.Where(a => componentIds.Contains(a.Id)).ToList())
                RemoveAssembly(assembly);
            // Runs after the components are gone, and an instance with no referenced entity is
            // never treated as dangling. Example: with ids {5}, an instance that references part 5
            // is dropped from the product and from every remaining assembly that contains it.
            foreach (var instance in instances.Where(i => i.ReferencedEntity != null && componentIds.Contains(i.ReferencedEntity.Id)).ToList())
            {
                RemoveInstance(instance);
                // Only assemblies still listed are searched, because the removed ones were taken
                // out above.
                foreach (var assembly in assemblies.Where(a => a.ContainsInstance(instance)))
                    assembly.RemoveInstance(instance);
            }
        }

        /// <summary>
        /// Parts, then assemblies, as a new list on each read.
        /// </summary>
        public IEnumerable<ICadDagComponent> Components => parts.Cast<ICadDagComponent>().Concat(assemblies).ToList();

        /// <summary>
        /// Components that are not placed only by deleted occurrences.
        /// </summary>
        public IEnumerable<ICadDagComponent> ComponentsNotDeleted => Components.Where(c => !(c.UseCount > 0 && c.PostDeleteUseCount == 0)).ToList();

        /// <summary>
        /// Counts non-deleted parts plus non-deleted instances; assemblies are not counted
        /// themselves, and a part used nowhere (UseCount 0) still counts.
        /// </summary>
        public int ComponentsNotDeletedCount => parts.Count(p => !(p.UseCount > 0 && p.AreAllOccurrencesDeleted)) + InstancesNotDeleted.Count();

        /// <summary>
        /// Parts are searched before assemblies, over a freshly built list.
        /// </summary>
        public ICadDagComponent ComponentById(int componentId) => Components.FirstOrDefault(c => c.Id == componentId);

        public ICadPart PartById(int partId) => parts.FirstOrDefault(p => p.Id == partId);

        public ICadPart PartByName(string name) => parts.FirstOrDefault(p => p.MatchesName(name));

        /// <summary>
        /// nameIndex counts among the name matches in list order: with parts named Bolt, Nut, Bolt,
        /// index 1 returns the second Bolt, and an index past the matches gives null.
        /// </summary>
        public ICadPart PartByNameAndCount(string name, int nameIndex) => parts.Where(p => p.MatchesName(name)).Skip(nameIndex).FirstOrDefault();

        /// <summary>
        /// Null both when no part matches and when several do.
        /// </summary>
        public ICadPart PartByNameUnique(string name) => Unique(parts.Where(p => p.MatchesName(name)));

        /// <summary>
        /// Compares PublishedName with exact ordinal string equality, unlike the MatchesName
        /// lookups.
        /// </summary>
        public ICadPart PartByPublishedNameUnique(string name) => Unique(parts.Where(p => p.PublishedName == name));

        public ICadAssembly AssemblyById(int assemblyId) => assemblies.FirstOrDefault(a => a.Id == assemblyId);

        public ICadAssembly AssemblyByName(string name) => assemblies.FirstOrDefault(a => a.MatchesName(name));

        public ICadAssembly AssemblyByNameAndCount(string name, int nameIndex) => assemblies.Where(a => a.MatchesName(name)).Skip(nameIndex).FirstOrDefault();

        public ICadAssembly AssemblyByNameAndActionId(string name, int actionId) => assemblies.FirstOrDefault(a => a.MatchesName(name) && a.ActionId == actionId);

        public ICadAssembly AssemblyByNameUnique(string name) => Unique(assemblies.Where(a => a.MatchesName(name)));

        public ICadAssembly AssemblyByPublishedNameUnique(string name) => Unique(assemblies.Where(a => a.PublishedName == name));

        public ICadInstance InstanceById(int instanceId) => instances.FirstOrDefault(i => i.Id == instanceId);

        public ICadInstance InstanceByName(string name) => instances.FirstOrDefault(i => i.MatchesName(name));

        public ICadInstance InstanceByNameAndCount(string name, int nameIndex) => instances.Where(i => i.MatchesName(name)).Skip(nameIndex).FirstOrDefault();

        public ICadInstance InstanceByNameUnique(string name) => Unique(instances.Where(i => i.MatchesName(name)));

        public ICadInstance InstanceByPublishedNameUnique(string name) => Unique(instances.Where(i => i.PublishedName == name));

        /// <summary>
        /// Reads at most two matches: a single match is returned, while none or two or more give
        /// null.
        /// </summary>
        private static T Unique<T>(IEnumerable<T> matches) where T : class
        {
            var list = matches.Take(2).ToList();
            return list.Count == 1 ? list[0] : null;
        }

        /// <summary>
        /// The instance's own ContainerAssembly wins; otherwise this returns the first listed
        /// assembly that contains it, or null.
        /// </summary>
        public ICadAssembly FindParentAssembly(ICadInstance instance)
        {
            return instance.ContainerAssembly ?? assemblies.FirstOrDefault(a => a.ContainsInstance(instance));
        }

        /// <summary>
        /// Non-empty layer names of all components, each once, in the order first seen.
        /// </summary>
        public IEnumerable<string> Layers => Components.Select(c => c.Layer).Where(l => !string.IsNullOrEmpty(l)).Distinct().ToList();

        public bool HasPartBodies => parts.Any(p => p.BodiesCount > 0);

        public IEnumerable<ICadAssembly> CollapsedAssemblies => assemblies.Where(a => a.CollapseOnExport).ToList();

        public bool HasCollapsedAssemblies => assemblies.Any(a => a.CollapseOnExport);

        #endregion Parts, assemblies, instances

        #region Children of components

        /// <summary>
        /// Annotations of all components, concatenated component by component into a new list.
        /// </summary>
        public IEnumerable<ICadGdtAnnotation> GdtAnnotations => Components.SelectMany(c => c.GdtAnnotations).ToList();

        public IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted => GdtAnnotations.Where(g => !g.IsDeleted).ToList();

        public IEnumerable<ICadOverlayTextBox> OverlayTextBoxes => Components.SelectMany(c => c.OverlayTextBoxes).ToList();

        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometry => Components.SelectMany(c => c.SupplementalGeometry).ToList();

        public IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted => SupplementalGeometry.Where(s => !s.IsDeleted).ToList();

        /// <summary>
        /// The child is added to its owner component, or to the root assembly when it has none,
        /// and gets an occurrence under each occurrence of that component, with the id a rebuild
        /// of the tree gives it.
        /// </summary>
        public void AddGdt(ICadGdtAnnotation gdt)
        {
            // An annotation with no owner goes to the root assembly; with neither, the call does
            // nothing.
            var owner = gdt.OwnerComponent ?? RootAssembly;
            if (owner == null)
                return;
            owner.AddGdt(gdt);
            // Occurrences of the owner keyed by id, used to find which recorded tree positions
            // belong to it.
            var ownerOccurrences = componentOccurrences.OfType<CadDocComponentOccurrence>().Where(o => o.DagComponent == owner).ToDictionary(o => o.Id);
            // The path map is copied with ToList because new annotation paths are added to it
            // inside the loop. Example: an owner placed at path r/12 with occurrence id 30 gives
            // path r/12/g40 for annotation 40.
            foreach (var path in occurrenceIdsByPath.Where(p => ownerOccurrences.ContainsKey(p.Value)).ToList())
            {
                var occurrence = ownerOccurrences[path.Value];
                string gdtPath = path.Key + "/g" + gdt.Id;
                // Reuses an id already recorded for that position, else allocates one and records
                // it, so the next RebuildOccurrenceTree hands the same id back.
                if (!occurrenceIdsByPath.TryGetValue(gdtPath, out int id))
                    occurrenceIdsByPath[gdtPath] = id = document.AllocateNewId();
                // No OccurrenceAdded event is raised for occurrences made here.
                AddChildOccurrence(occurrence, new CadDocGdtOccurrence(document, id, occurrence, gdt));
            }
        }

        /// <summary>
        /// The child and its occurrences go.
        /// </summary>
        public void RemoveGdt(ICadGdtAnnotation gdt)
        {
            // An annotation without an owner is not detached from any component, but its
            // occurrences are still removed below.
            gdt.OwnerComponent?.RemoveGdt(gdt);
            // Copied with ToList because matching occurrences are removed from childOccurrences
            // during the loop. Their path entries stay in occurrenceIdsByPath until a rebuild
            // replaces the map.
            foreach (var occurrence in childOccurrences.OfType<CadDocGdtOccurrence>().Where(o => o.Gdt == gdt).ToList())
            {
                childOccurrences.Remove(occurrence);
                (occurrence.Parent as CadDocComponentOccurrence)?.RemoveGdtOccurrence(occurrence);
            }
        }

        /// <summary>
        /// The owner, or the root assembly when there is none, receives the box; no occurrence is
        /// made here, and with neither owner nor root nothing happens.
        /// </summary>
        public void AddOverlayTextBox(ICadOverlayTextBox overlayTextBox) => (overlayTextBox.OwnerComponent ?? RootAssembly)?.AddOverlayTextBox(overlayTextBox);

        /// <summary>
        /// A box with no owner is left as it is.
        /// </summary>
        public void RemoveOverlayTextBox(ICadOverlayTextBox overlayTextBox) => overlayTextBox.OwnerComponent?.RemoveOverlayTextBox(overlayTextBox);

        /// <summary>
        /// Same owner fallback as AddOverlayTextBox; no occurrence is created here.
        /// </summary>
        public void AddSupplementalGeometry(ICadSupplementalGeometry sup) => (sup.OwnerComponent ?? RootAssembly)?.AddGeometry(sup);

        public void RemoveSupplementalGeometry(ICadSupplementalGeometry sup) => sup.OwnerComponent?.RemoveSupplementalGeometry(sup);

        /// <summary>
        /// Null when no component has the id or when none of its annotations matches.
        /// </summary>
        public ICadGdtAnnotation FindGdtAnnotationByName(int componentId, string name) => ComponentById(componentId)?.GdtAnnotations.FirstOrDefault(g => g.MatchesName(name));

        public ICadOverlayTextBox FindOverlayTextBoxByName(int componentId, string name) => ComponentById(componentId)?.OverlayTextBoxes.FirstOrDefault(o => o.MatchesName(name));

        public ICadGdtAnnotation GdtAnnotationById(int componentId, int gdtId) => ComponentById(componentId)?.FindGdtById(gdtId);

        #endregion Children of components

        #region Text heights

        /// <summary>
        /// A later call for the same action replaces the height.
        /// </summary>
        public void AddGdtTextHeightInMeters(int actionId, float textHeightInMeters)
        {
            gdtTextHeights[actionId] = textHeightInMeters;
        }

        /// <summary>
        /// The height recorded for the annotation's import, else the annotation's own height, else
        /// the root height.
        /// </summary>
        public float GdtTextHeightInMeters(ICadGdtAnnotation gdt)
        {
            // Example: with {7: 0.004} recorded, an annotation from action 7 gets 0.004 whatever
            // its own height, while one from action 9 whose own height is 0 falls back to
            // RootTextHeightInMeters.
            if (gdtTextHeights.TryGetValue(gdt.ActionId, out float height))
                return height;
            return gdt.TextHeightInMeters > 0 ? (float)gdt.TextHeightInMeters : RootTextHeightInMeters();
        }

        /// <summary>
        /// The height recorded for the root assembly's action, else the largest recorded height,
        /// else 0 when no import recorded one.
        /// </summary>
        public float RootTextHeightInMeters()
        {
            // Example: with {4: 0.005, 9: 0.01} recorded and the root's action being 6, the
            // largest value, 0.01, is returned.
            if (RootAssembly != null && gdtTextHeights.TryGetValue(RootAssembly.ActionId, out float height))
                return height;
            return gdtTextHeights.Count > 0 ? gdtTextHeights.Values.Max() : 0f;
        }

        public bool HasGdtTextHeightInMetersForImport(int importActionId) => gdtTextHeights.ContainsKey(importActionId);

        #endregion Text heights

        #region Occurrence tree

        public ICadAssembly RootAssembly
        {
            get => rootAssembly;
            // Setting an assembly also lists it (AddAssembly ignores one already there); setting
            // null only clears the root and leaves the old assembly listed. The occurrence tree is
            // not rebuilt.
            set
            {
                rootAssembly = value;
                if (value != null)
                    AddAssembly(value);
            }
        }

        /// <summary>
        /// Null until RebuildOccurrenceTree runs with a root assembly.
        /// </summary>
        public ICadAssemblyOccurrence RootOccurrence => rootOccurrence;

        public ICadComponentOccurrence RootOccurrenceForExport => rootOccurrence;

        public ICadDagComponent RootComponentForExport => RootAssembly;

        public IEnumerable<ICadComponentOccurrence> Occurrences => componentOccurrences;

        public IEnumerable<ICadComponentOccurrence> OccurrencesNotDeleted => componentOccurrences.Where(o => !o.IsDeleted).ToList();

        public int OccurrenceCount => componentOccurrences.Count;

        /// <summary>
        /// Every component occurrence except the root, then every child occurrence, as a new array.
        /// </summary>
        public ICadOccurrence[] AllOccurrencesExceptRoot =>
            componentOccurrences.Where(o => !ReferenceEquals(o, rootOccurrence)).Cast<ICadOccurrence>().Concat(childOccurrences).ToArray();

        public IEnumerable<ICadChildOccurrence> AllNonComponentOccurrences => childOccurrences;

        /// <summary>
        /// Builds the occurrence tree again from the root assembly: one occurrence for every path
        /// of instances, and under each the occurrences of the component's annotations,
        /// supplemental geometry, views and bodies. An occurrence at a position that existed before
        /// keeps its id, its imported attributes, its deleted flag and its overrides.
        /// </summary>
        public void RebuildOccurrenceTree()
        {
            // State to carry over is captured before the lists are cleared: the old occurrences by
            // id, the old path map, and for each old component occurrence the id of its component
            // (-1 when it has none). Ids must be unique across both lists, since ToDictionary
            // throws on a repeat.
            var oldOccurrences = componentOccurrences.Cast<ICadOccurrence>().Concat(childOccurrences).OfType<CadDocOccurrence>().ToDictionary(o => o.Id);
            var oldIdsByPath = occurrenceIdsByPath;
            var oldEntityIds = componentOccurrences.ToDictionary(o => o.Id, o => o.DagComponent?.Id ?? -1);
            // A fresh map, so positions that no longer exist drop out; IdFor copies over only the
            // paths it visits.
            occurrenceIdsByPath = new Dictionary<string, int>();
            componentOccurrences.Clear();
            childOccurrences.Clear();
            rootOccurrence = null;

            var addedIds = new List<int>();
            // Returns the id recorded for the path in the old map, or allocates a new one and
            // notes it for OccurrenceAdded; either way the path is recorded in the new map.
            int IdFor(string path)
            {
                if (!oldIdsByPath.TryGetValue(path, out int id))
                {
                    id = document.AllocateNewId();
                    addedIds.Add(id);
                }
                occurrenceIdsByPath[path] = id;
                return id;
            }

            if (RootAssembly != null)
            {
                // The root occurrence has no parent and no instance, and its path is the fixed
                // string r; the root assembly starts the set of ancestors that stops cycles.
                rootOccurrence = new CadDocAssemblyOccurrence(document, IdFor("r"), null, null, RootAssembly);
                componentOccurrences.Add(rootOccurrence);
                BuildBelow(rootOccurrence, RootAssembly, "r", new HashSet<ICadAssembly> { RootAssembly }, IdFor);
            }

            // A rebuilt occurrence whose id existed before, which means it sits at the same
            // position, is matched to its old object by id and takes over that object's state.
            foreach (var occurrence in componentOccurrences.Cast<ICadOccurrence>().Concat(childOccurrences).OfType<CadDocOccurrence>())
            {
                if (oldOccurrences.TryGetValue(occurrence.Id, out var previous))
                    KeepState(previous, occurrence);
            }

            // Only former component occurrences are reported. The flag is true when no rebuilt
            // component occurrence references the same component; for example, removing the last
            // placement of part 8 sends true for that occurrence.
            foreach (var removed in oldEntityIds.Where(o => !occurrenceIdsByPath.ContainsValue(o.Key)))
                OccurrenceRemoved?.Invoke(this, new RemoveOccurrenceEventArgs(removed.Key, componentOccurrences.All(o => o.DagComponent?.Id != removed.Value)));
            // Added ids include child occurrences, since IdFor serves both kinds.
            foreach (var id in addedIds)
                OccurrenceAdded?.Invoke(this, new EntityIdEventArgs(id));
            // Fires even when there is no root assembly and the tree is empty.
            RootOccurrenceCreated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The tree is rebuilt; occurrences keep their state by position (see
        /// RebuildOccurrenceTree).
        /// </summary>
        public void RefreshOccurrenceTree()
        {
            RebuildOccurrenceTree();
        }

        /// <summary>
        /// Creates the occurrences below one occurrence, recursing depth-first. Each path extends
        /// its parent's: children add /g, /s, /v or /b plus the entity id, and sub-components add /
        /// plus the instance id. Example: instance 12 under the root has path r/12, and its body 55
        /// has r/12/b55.
        /// </summary>
        private void BuildBelow(CadDocComponentOccurrence occurrence, ICadDagComponent component, string path, HashSet<ICadAssembly> assembliesOnPath, Func<string, int> idFor)
        {
            foreach (var gdt in component.GdtAnnotations)
                AddChildOccurrence(occurrence, new CadDocGdtOccurrence(document, idFor(path + "/g" + gdt.Id), occurrence, gdt));
            foreach (var sup in component.SupplementalGeometry)
                AddChildOccurrence(occurrence, new CadDocSupplementalGeometryOccurrence(document, idFor(path + "/s" + sup.Id), occurrence, sup));
            foreach (var view in component.Views)
                AddChildOccurrence(occurrence, new CadDocViewOccurrence(document, idFor(path + "/v" + view.Id), occurrence, view));
            // Only parts get body occurrences.
            if (component is ICadPart part)
            {
                foreach (var body in part.Bodies)
                    AddChildOccurrence(occurrence, new CadDocBodyOccurrence(document, idFor(path + "/b" + body.Id), occurrence, body));
            }

            // A part, or a component under a non-assembly occurrence, has no sub-occurrences.
            if (!(component is ICadAssembly assembly) || !(occurrence is CadDocAssemblyOccurrence assemblyOccurrence))
                return;

            // Instances that reference nothing are skipped, as are instances whose referenced
            // entity is neither an assembly nor a part.
            foreach (var instance in assembly.Instances.Where(i => i.ReferencedEntity != null))
            {
                string childPath = path + "/" + instance.Id;
                if (instance.ReferencedEntity is ICadAssembly childAssembly)
                {
                    // An assembly that contains itself would never end; such an instance is left out.
                    if (assembliesOnPath.Contains(childAssembly))
                        continue;
                    var child = new CadDocAssemblyOccurrence(document, idFor(childPath), assemblyOccurrence, instance, childAssembly);
                    assemblyOccurrence.AddChild(child);
                    componentOccurrences.Add(child);
                    // The set holds only the ancestors on the current branch: an assembly is added
                    // before descending and removed afterwards, so the same assembly may still
                    // appear in sibling branches. Example: root A holds B twice, so both B
                    // occurrences are built, but an instance of A inside B is skipped.
                    assembliesOnPath.Add(childAssembly);
                    BuildBelow(child, childAssembly, childPath, assembliesOnPath, idFor);
                    assembliesOnPath.Remove(childAssembly);
                }
                else if (instance.ReferencedEntity is ICadPart childPart)
                {
                    // A part is recursed into only to add its child occurrences; the recursion
                    // then stops at the assembly check.
                    var child = new CadDocPartOccurrence(document, idFor(childPath), assemblyOccurrence, instance, childPart);
                    assemblyOccurrence.AddChild(child);
                    componentOccurrences.Add(child);
                    BuildBelow(child, childPart, childPath, assembliesOnPath, idFor);
                }
            }
        }

        /// <summary>
        /// Attaches the child to its parent by kind and always lists it; a kind the switch does not
        /// match is listed but not attached.
        /// </summary>
        private void AddChildOccurrence(CadDocComponentOccurrence parent, CadDocChildOccurrence child)
        {
            switch (child)
            {
                case CadDocGdtOccurrence gdt: parent.AddGdtOccurrence(gdt); break;
                case CadDocSupplementalGeometryOccurrence sup: parent.AddSupplementalGeometryOccurrence(sup); break;
                case CadDocViewOccurrence view: parent.AddViewOccurrence(view); break;
                case CadDocBodyOccurrence body: parent.AddBodyOccurrence(body); break;
            }
            childOccurrences.Add(child);
        }

        /// <summary>
        /// Copies the state a rebuild must keep from the old occurrence to its replacement at the
        /// same position: imported attributes, the stale flag, the self-deleted flag for component
        /// occurrences, and for part occurrences the override colours, opacity, flashing and legacy
        /// body id.
        /// </summary>
        private static void KeepState(CadDocOccurrence previous, CadDocOccurrence rebuilt)
        {
            previous.CopyImportedAttributesTo(rebuilt);
            rebuilt.IsStale = previous.IsStale;
            if (previous is CadDocComponentOccurrence oldComponent && rebuilt is CadDocComponentOccurrence newComponent)
                newComponent.IsSelfDeleted = oldComponent.IsSelfDeleted;
            if (previous is CadDocPartOccurrence oldPart && rebuilt is CadDocPartOccurrence newPart)
            {
                newPart.OverrideColor = oldPart.OverrideColor;
                newPart.ViewOverrideColor = oldPart.ViewOverrideColor;
                newPart.QueryViewOverrideOpacity = oldPart.QueryViewOverrideOpacity;
                newPart.ViewFlashing = oldPart.ViewFlashing;
                newPart.BodyOccurrenceIdToSupportLegacyStylePartOccurrence = oldPart.BodyOccurrenceIdToSupportLegacyStylePartOccurrence;
            }
        }

        public ICadComponentOccurrence OccurrenceById(int occurrenceId) => componentOccurrences.FirstOrDefault(o => o.Id == occurrenceId);

        /// <summary>
        /// Null when there is no root occurrence or when the crumb leads nowhere.
        /// </summary>
        public ICadComponentOccurrence OccurrenceByBreadcrumb(IList<int> path) => rootOccurrence?.FindByPath(path);

        public ICadComponentOccurrence OccurrenceByName(string name) => componentOccurrences.FirstOrDefault(o => o.MatchesName(name));

        /// <summary>
        /// Searches both component and child occurrences.
        /// </summary>
        public List<ICadEntity> OccurrencesWithName(string name) =>
            componentOccurrences.Cast<ICadEntity>().Concat(childOccurrences).Where(o => o.MatchesName(name)).ToList();

        /// <summary>
        /// Occurrences of the component, or of the instance, with that id.
        /// </summary>
        public IEnumerable<ICadComponentOccurrence> GetOccurrencesForEntity(int entityId) =>
            componentOccurrences.Where(o => o.DagComponent?.Id == entityId || o.Instance?.Id == entityId).ToList();

        public int GetOccurrenceCountForEntity(int entityId) => GetOccurrencesForEntity(entityId).Count();

        public ICadComponentOccurrence GetFirstOccurrenceOfEntity(int entityId) => GetOccurrencesForEntity(entityId).FirstOrDefault();

        /// <summary>
        /// A child occurrence matches through the id of the entity it references, so one annotation
        /// with three placements gives three results.
        /// </summary>
        public IEnumerable<ICadChildOccurrence> GetChildOccurrencesForEntity(int entityId) =>
            childOccurrences.Where(o => o.ReferencedEntity?.Id == entityId).ToList();

        public ICadChildOccurrence ChildOccurrenceById(int childOccurrenceId) => childOccurrences.FirstOrDefault(o => o.Id == childOccurrenceId);

        public ICadGdtOccurrence GetGdtOccurrenceById(int gdtOccurrenceId) => childOccurrences.OfType<ICadGdtOccurrence>().FirstOrDefault(o => o.Id == gdtOccurrenceId);

        public ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int overlayTextBoxOccurrenceId) =>
            childOccurrences.OfType<ICadOverlayTextBoxOccurrence>().FirstOrDefault(o => o.Id == overlayTextBoxOccurrenceId);

        public ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int supplementalGeometryOccurrenceId) =>
            childOccurrences.OfType<ICadSupplementalGeometryOccurrence>().FirstOrDefault(o => o.Id == supplementalGeometryOccurrenceId);

        public ICadViewOccurrence GetViewOccurrenceById(int viewOccurrenceId) => childOccurrences.OfType<ICadViewOccurrence>().FirstOrDefault(o => o.Id == viewOccurrenceId);

        /// <summary>
        /// Makes a view occurrence with a new id, but does not attach it to the parent, list it or
        /// record its path.
        /// </summary>
        public ICadViewOccurrence CreateViewOccurrence(INamedView view, ICadComponentOccurrence parentOccurrence)
        {
            return new CadDocViewOccurrence(document, document.AllocateNewId(), parentOccurrence, view);
        }

        /// <summary>
        /// The body gets an occurrence under the root occurrence.
        /// </summary>
        public void AddBody(ICadBody newBody)
        {
            // Without a root occurrence the body is ignored; the new id is not recorded in
            // occurrenceIdsByPath.
            if (rootOccurrence == null)
                return;
            var occurrence = new CadDocBodyOccurrence(document, document.AllocateNewId(), rootOccurrence, newBody);
            AddChildOccurrence(rootOccurrence, occurrence);
        }

        /// <summary>
        /// Walks down from the root matching each instance fingerprint; the match is good when
        /// every step matched the whole fingerprint.
        /// </summary>
        public ICadComponentOccurrence FindOccurrenceByPath(IEnumerable<InstanceFingerprint> occurrencePath, out bool isGoodMatch)
        {
            // An empty path yields the root occurrence with a good match, or null when there is no
            // root.
            isGoodMatch = true;
            ICadComponentOccurrence current = rootOccurrence;
            foreach (var instanceFingerprint in occurrencePath)
            {
                // Only assembly occurrences have nodes, so reaching a part with steps left ends
                // the walk with no result.
                var nodes = (current as ICadAssemblyOccurrence)?.Nodes.ToList();
                if (nodes == null)
                {
                    isGoodMatch = false;
                    return null;
                }
                // A full fingerprint match is preferred; the looser Equals is tried only
                // afterwards, and using it marks the whole result as not good. Nodes without an
                // instance never match.
                var next = nodes.FirstOrDefault(n => n.Instance != null && instanceFingerprint.FullEquals(n.Instance.Fingerprint));
                if (next == null)
                {
                    next = nodes.FirstOrDefault(n => n.Instance != null && instanceFingerprint.Equals(n.Instance.Fingerprint));
                    isGoodMatch = false;
                }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// The occurrence at the same bread crumb, else the one with an equal fingerprint.
        /// </summary>
        public ICadComponentOccurrence FindMatchingOccurrence(ICadComponentOccurrence otherOccurrence)
        {
            // The bread crumb is tried first because it names one position; the fingerprint
            // fallback returns the first equal occurrence in tree order.
            return OccurrenceByBreadcrumb(otherOccurrence.BreadCrumb)
                   ?? componentOccurrences.FirstOrDefault(o => otherOccurrence.Fingerprint.Equals(o.Fingerprint));
        }

        public HashSet<int> GetOccurrencesThatAreUnavailableDueToCollapse()
        {
            // Covers child occurrences as well as component occurrences.
            return new HashSet<int>(componentOccurrences.Cast<ICadOccurrence>().Concat(childOccurrences).Where(o => o.IsCoveredByCollapseAssembly).Select(o => o.Id));
        }

        public void ApplyOccurrenceOverrideColorMap(Dictionary<CadDocBreadCrumbPath, Color4f> breadCrumbToOverrideColorMap)
        {
            // Only part occurrences take a colour; crumbs that lead to no occurrence, or to an
            // assembly occurrence, are skipped.
            foreach (var entry in breadCrumbToOverrideColorMap)
            {
                if (OccurrenceByBreadcrumb(entry.Key.Path) is ICadPartOccurrence partOccurrence)
                    partOccurrence.OverrideColor = entry.Value;
            }
        }

        public Dictionary<CadDocBreadCrumbPath, Color4f> GetOccurrenceOverrideColorMap()
        {
            // Includes only part occurrences that have an override colour, keyed by bread crumb
            // path, the form that ApplyOccurrenceOverrideColorMap reads back.
            return componentOccurrences.OfType<ICadPartOccurrence>()
                                       .Where(o => o.OverrideColor != null)
                                       .ToDictionary(o => o.BreadCrumbPath, o => o.OverrideColor);
        }

        /// <summary>
        /// An empty box when there is no root assembly.
        /// </summary>
        public BBox BoundingBox => RootAssembly?.CalculateBoundingBox(false) ?? new BBox();

        public BBox BoundingBoxGeometryOnly => RootAssembly?.CalculateBoundingBox(true) ?? new BBox();

        #endregion Occurrence tree

        #region Create and copy

        public ICadAssembly CreateRootAssembly() => CreateRootAssemblyAndForceSetId(document.AllocateNewId());

        /// <summary>
        /// The assembly becomes root through RootAssembly, which also lists it; the previous root
        /// stays listed, and the tree is not rebuilt.
        /// </summary>
        public ICadAssembly CreateRootAssemblyAndForceSetId(int id)
        {
            var assembly = new CadDocAssembly(document, id);
            assembly.ForceSetNameToBeRoot();
            RootAssembly = assembly;
            return assembly;
        }

        public ICadPart CreateCadPart() => CreateCadPart(null);

        /// <summary>
        /// A null id allocates a new one from the document; a given id is used as it is.
        /// </summary>
        public ICadPart CreateCadPart(int? id)
        {
            var part = new CadDocPart(document, id ?? document.AllocateNewId());
            AddPart(part);
            return part;
        }

        public ICadAssembly CreateCadAssembly()
        {
            var assembly = new CadDocAssembly(document, document.AllocateNewId());
            AddAssembly(assembly);
            return assembly;
        }

        public ICadInstance CreateCadInstance()
        {
            var instance = new CadDocInstance(document, document.AllocateNewId());
            AddInstance(instance);
            return instance;
        }

        /// <summary>
        /// The view is not added to the component; callers add it with AddView.
        /// </summary>
        public INamedView CreateNamedView(string name, RenderMode renderMode, int creatingActionId, ICadDagComponent ownerComponent)
        {
            return new NamedView(name, renderMode, creatingActionId, document, ownerComponent);
        }

        /// <summary>
        /// The copy comes from the source part's DeepCopy with this document as the target; this
        /// method does not list it with AddPart.
        /// </summary>
        public ICadPart CopyCadPart(ICadPart sourcePart, string newName, string newPublishedName, int newActionId, bool copyAll)
        {
            return sourcePart.DeepCopy(document, false, newName, newPublishedName, newActionId, false, copyAll);
        }

        /// <summary>
        /// A new assembly in this product with deep copies of the source's original instances.
        /// </summary>
        public ICadAssembly CopyOriginalAssembly(ICadAssembly sourceAssembly, bool copyAll)
        {
            // CreateCadAssembly gives a new id and lists the copy at once.
            var copy = CreateCadAssembly();
            copy.Name = sourceAssembly.Name;
            copy.ActionId = sourceAssembly.ActionId;
            copy.ResetPublishedName(sourceAssembly.PublishedName);
            copy.Layer = sourceAssembly.Layer;
            copy.CopyImportedAttributesFromComponent(sourceAssembly);
            // Only the source's original instances are copied, each deep-copied into this
            // document; SaveOriginalInstances then makes those copies the copy's own originals.
            foreach (var instance in sourceAssembly.OriginalInstances)
                copy.AddInstance(instance.DeepCopy(document));
            copy.SaveOriginalInstances();
            // Children are deep-copied, with the new assembly as owner, only when copyAll is set.
            if (copyAll)
            {
                foreach (var gdt in sourceAssembly.GdtAnnotations)
                    copy.AddGdt(gdt.DeepCopy(copy));
                foreach (var sup in sourceAssembly.SupplementalGeometry)
                    copy.AddGeometry(sup.DeepCopy(copy, false));
                foreach (var view in sourceAssembly.Views)
                    copy.AddView(view.DeepCopy(document, copy));
            }
            return copy;
        }

        public bool HasBeenCopied { get; private set; }

        /// <summary>
        /// A new document sharing this product's definitions; with the flag, the user views,
        /// animations, process plan, inspection plan and override colours are copied too.
        /// </summary>
        public ICadDocument ShallowCopy(bool copyUserDefinedViewsAndAnimationsAndProcessPlanAndOverrideColors)
        {
            // The new document records this one as its original, and its id counter starts at this
            // document's highest id, so ids allocated there do not repeat the ids of shared
            // entities.
            var copy = new CadDocument { OriginalCadDocument = document };
            copy.SetHighestAllocatedId(document.HighestAllocatedId);
            var copyProduct = (CadProduct)copy.GetProduct();
            // Definitions and query objects are shared by reference, not copied.
            copyProduct.parts.AddRange(parts);
            copyProduct.assemblies.AddRange(assemblies);
            copyProduct.instances.AddRange(instances);
            copyProduct.rootAssembly = rootAssembly;
            copyProduct.queries.AddRange(queries);
            if (copyUserDefinedViewsAndAnimationsAndProcessPlanAndOverrideColors)
            {
                // User views, unlike definitions, are deep-copied into the new document; the
                // planning objects are shared.
                copyProduct.userDefinedViews.AddRange(userDefinedViews.Select(v => v.DeepCopy(copy)));
                copyProduct.ProcessPlanning = ProcessPlanning;
                copyProduct.InspectionPlanning = InspectionPlanning;
            }
            // The path map is copied before the rebuild so that the copy's occurrences get the
            // same ids as this tree's.
            copyProduct.occurrenceIdsByPath = new Dictionary<string, int>(occurrenceIdsByPath);
            copyProduct.RebuildOccurrenceTree();
            if (copyUserDefinedViewsAndAnimationsAndProcessPlanAndOverrideColors)
            {
                // Colours and animations need the copy's rebuilt tree, so they are applied after
                // RebuildOccurrenceTree; override colours are matched by bread crumb.
                copyProduct.ApplyOccurrenceOverrideColorMap(GetOccurrenceOverrideColorMap());
                CopyAnimationSequencesForCollapse(copy);
            }
            // Set on this product, the source, not on the copy.
            HasBeenCopied = true;
            return copy;
        }

        /// <summary>
        /// Removes the entities from the product and from the components that hold them, then
        /// rebuilds the tree. The action id is not needed to find them.
        /// </summary>
        public void Purge(IList<ICadEntity> deadEntities, int actionId)
        {
            // Each entity is handled by its kind, and entities of any other kind are ignored; all
            // removals happen before the single rebuild at the end.
            foreach (var entity in deadEntities)
            {
                switch (entity)
                {
                    case ICadPart part:
                        RemovePart(part);
                        break;
                    case ICadAssembly assembly:
                        RemoveAssembly(assembly);
                        break;
                    case ICadInstance instance:
                        // The instance is removed from the product list first; FindParentAssembly
                        // searches the assemblies, not that list, so it still finds the holder.
                        RemoveInstance(instance);
                        FindParentAssembly(instance)?.RemoveInstance(instance);
                        break;
                    case ICadGdtAnnotation gdt:
                        RemoveGdt(gdt);
                        break;
                    case ICadSupplementalGeometry sup:
                        RemoveSupplementalGeometry(sup);
                        break;
                    case ICadOverlayTextBox overlayTextBox:
                        RemoveOverlayTextBox(overlayTextBox);
                        break;
                    case INamedView view:
                        // A view is dropped both from its owning component and from the user
                        // views.
                        view.OwnerComponent?.RemoveView(view);
                        userDefinedViews.Remove(view);
                        break;
                }
            }
            RebuildOccurrenceTree();
        }

        /// <summary>
        /// Empties the product: definitions, tree, views, queries and the recorded import data.
        /// </summary>
        public void Clear()
        {
            // No removal events are raised, the tree is not rebuilt, and the document's id counter
            // is not touched.
            parts.Clear();
            assemblies.Clear();
            instances.Clear();
            rootAssembly = null;
            rootOccurrence = null;
            componentOccurrences.Clear();
            childOccurrences.Clear();
            occurrenceIdsByPath.Clear();
            userDefinedViews.Clear();
            queries.Clear();
            queryWarnings.Clear();
            gdtTextHeights.Clear();
            actionIdToFormatId.Clear();
            fastNameIndex = null;
            // Process planning returns to the empty plan from NoProcessPlanning, while
            // InspectionPlanning becomes null.
            ProcessPlanning = NoProcessPlanning();
            InspectionPlanning = null;
            animations.Clear();
        }

        #endregion Create and copy

        #region Names

        public void RebuildFastNameIndex()
        {
            // Groups parts, assemblies and instances by kind and exact name, then numbers each
            // group from 0 by ascending id. Example: parts named Bolt with ids 9 and 3 get 1 and
            // 0, and an assembly named Bolt is in a group of its own.
            fastNameIndex = new Dictionary<ICadDagBase, int>();
            foreach (var group in parts.Cast<ICadDagBase>().Concat(assemblies).Concat(instances).GroupBy(e => KindAndName(e)))
            {
                int index = 0;
                foreach (var entity in group.OrderBy(e => e.Id))
                    fastNameIndex[entity] = index++;
            }
        }

        public void ClearFastNameIndex()
        {
            fastNameIndex = null;
        }

        /// <summary>
        /// Position of the entity among the same-named entities of its kind, ordered by id.
        /// </summary>
        public int FindIndexOfName(ICadDagBase entity)
        {
            // The index is used only while it is built and contains the entity; otherwise the
            // position is computed the same way from the current lists. An entity missing from its
            // list gives -1, which is returned as 0.
            if (fastNameIndex != null && fastNameIndex.TryGetValue(entity, out int index))
                return index;

            // Anything that is neither a part nor an assembly is counted among the instances.
            IEnumerable<ICadDagBase> sameKind = entity is ICadPart ? parts.Cast<ICadDagBase>()
                                              : entity is ICadAssembly ? assemblies.Cast<ICadDagBase>()
                                              : instances.Cast<ICadDagBase>();
            index = sameKind.Where(e => e.Name == entity.Name).OrderBy(e => e.Id).ToList().IndexOf(entity);
            return index < 0 ? 0 : index;
        }

        /// <summary>
        /// The kind prefix keeps parts, assemblies and instances that share a name in separate
        /// groups.
        /// </summary>
        private static string KindAndName(ICadDagBase entity) => (entity is ICadPart ? "p:" : entity is ICadAssembly ? "a:" : "i:") + entity.Name;

        #endregion Names

        #region Fingerprints

        public ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint)
        {
            return FindEntityByFingerprint(fingerprint, out _);
        }

        /// <summary>
        /// A single entity with an equal fingerprint is a match; among several, the one with a
        /// fully equal fingerprint. Bread crumb and core entity id fingerprints are resolved
        /// directly.
        /// </summary>
        public ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint, out EFingerprintMatchCodes outCode)
        {
            outCode = EFingerprintMatchCodes.ErrorNotFound;
            // A null fingerprint returns null with ErrorNotFound.
            if (fingerprint == null)
                return null;

            ICadEntity direct = null;
            bool resolvedDirectly = true;
            // These kinds name one entity each, so they bypass the equality search; Success is set
            // only when something was found.
            switch (fingerprint)
            {
                case WorkspaceFingerprint _:
                    direct = document.Workspace;
                    break;
                case RootAssemblyFingerprint _:
                    direct = RootAssembly;
                    break;
                case RootOccurrenceFingerprint _:
                    direct = rootOccurrence;
                    break;
                case TemporaryOccurrencesFingerprint temporary:
                    direct = OccurrenceByBreadcrumb(temporary.BreadCrumbPath.Path);
                    break;
                case EntityIdFingerprint entityIdFingerprint:
                    direct = FindEntityByCoreEntityId(entityIdFingerprint.EntityId);
                    break;
                default:
                    resolvedDirectly = false;
                    break;
            }
            if (resolvedDirectly)
            {
                if (direct != null)
                    outCode = EFingerprintMatchCodes.Success;
                return direct;
            }

            // Only the candidates for the fingerprint's kind are compared, using the looser Equals
            // first.
            var matches = CandidatesFor(fingerprint).Where(e => fingerprint.Equals(e.Fingerprint)).ToList();
            if (matches.Count == 0)
                return null;
            if (matches.Count == 1)
            {
                outCode = EFingerprintMatchCodes.Success;
                return matches[0];
            }

            // Several loose matches are narrowed by FullEquals. Example: three equal with one
            // fully equal gives that one with Success, while three equal with two or none fully
            // equal gives the first of the three with ErrorFoundButNotUnique.
            var exact = matches.Where(e => fingerprint.FullEquals(e.Fingerprint)).ToList();
            if (exact.Count == 1)
            {
                outCode = EFingerprintMatchCodes.Success;
                return exact[0];
            }
            outCode = EFingerprintMatchCodes.ErrorFoundButNotUnique;
            return matches[0];
        }

        /// <summary>
        /// Narrows the search to the collection that the fingerprint kind can match; an unknown
        /// kind scans every entity except the workspace.
        /// </summary>
        private IEnumerable<ICadEntity> CandidatesFor(ICoreFingerprint fingerprint)
        {
            switch (fingerprint)
            {
                case PartFingerprint _: return parts;
                case AssemblyFingerprint _: return assemblies;
                case InstanceFingerprint _: return instances;
                case OccurrenceFingerprint _: return componentOccurrences;
                case GdtFingerprint _: return GdtAnnotations;
                case SupplementalGeometryFingerprint _: return SupplementalGeometry;
                case OverlayTextBoxFingerprint _: return OverlayTextBoxes;
                // Views come from the components and from the user list, each once.
                case ViewFingerprint _: return Components.SelectMany(c => c.Views).Concat(userDefinedViews).Distinct();
                case GdtOccurrenceFingerprint _:
                case SupplementalGeometryOccurrenceFingerprint _:
                case OverlayTextBoxOccurrenceFingerprint _:
                case ViewOccurrenceFingerprint _:
                case BodyOccurrenceCaxFingerprint _:
                    return childOccurrences;
                default:
                    return AllEntities;
            }
        }

        public ICadEntity FindHideableEntityByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint);

        /// <summary>
        /// The cast gives null when the fingerprint resolves to an entity of another kind.
        /// </summary>
        public ICadComponentOccurrence FindOccurrenceByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadComponentOccurrence;

        public ICadPart FindPartByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadPart;

        public ICadAssembly FindAssemblyByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadAssembly;

        public ICadInstance FindInstanceByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadInstance;

        /// <summary>
        /// Unlike FindEntityByFingerprint, these take the first equal entity without checking
        /// uniqueness or reporting a code.
        /// </summary>
        public ICadEntity FindGdtByFingerprint(ICoreFingerprint fingerprint) => GdtAnnotations.FirstOrDefault(g => fingerprint.Equals(g.Fingerprint));

        public ICadEntity FindOverlayTextBoxByFingerprint(ICoreFingerprint fingerprint) => OverlayTextBoxes.FirstOrDefault(o => fingerprint.Equals(o.Fingerprint));

        public ICadEntity FindSupplementalGeometryByFingerprint(ICoreFingerprint fingerprint) => SupplementalGeometry.FirstOrDefault(s => fingerprint.Equals(s.Fingerprint));

        public ICadDagBase DagEntityByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadDagBase;

        public bool DoBothFingerprintsReferToTheSameEntity(ICoreFingerprint fp1, ICoreFingerprint fp2)
        {
            // True only when the first fingerprint resolves and both resolve to the same object;
            // two unresolved fingerprints give false.
            var first = FindFingerprintableByFingerprint(fp1);
            return first != null && ReferenceEquals(first, FindFingerprintableByFingerprint(fp2));
        }

        /// <summary>
        /// The face of the fingerprint's part with an equal fingerprint, else with the same pid.
        /// </summary>
        public ICadFace FaceByFingerprint(FaceFingerprint dualFingerprint, out EFingerprintMatchCodes outCode)
        {
            outCode = EFingerprintMatchCodes.ErrorNotFound;
            var part = FindPartByFingerprint(dualFingerprint.PartFingerprint);
            if (part == null)
                return null;

            // Only B-rep face fingerprints carry a variant slot; all others use slot 0.
            int slot = dualFingerprint is BrepFaceFingerprint brepFingerprint ? brepFingerprint.BrepVariantSlotIndex : 0;
            var faces = part.FacesByFingerprint(dualFingerprint, slot);
            if (faces.Count == 1)
            {
                outCode = EFingerprintMatchCodes.Success;
                return faces[0];
            }
            if (faces.Count > 1)
            {
                outCode = EFingerprintMatchCodes.ErrorFoundButNotUnique;
                return faces[0];
            }
            // When no fingerprint matches, this falls back to the face pid in the same slot,
            // reported as WarningSolelyByName; a null result keeps ErrorNotFound.
            var byPid = part.FindFaceByPid(dualFingerprint.FacePid, slot);
            if (byPid != null)
                outCode = EFingerprintMatchCodes.WarningSolelyByName;
            return byPid;
        }

        public IFingerprintable FindFingerprintableByFingerprint(ICoreFingerprint fingerprint)
        {
            // Faces are not entities, so they are resolved through their part; everything else
            // goes to the entity search.
            if (fingerprint is FaceFingerprint faceFingerprint)
                return FaceByFingerprint(faceFingerprint, out _);
            return FindEntityByFingerprint(fingerprint);
        }

        #endregion Fingerprints

        #region Core entity ids

        /// <summary>
        /// An id with a bread crumb names an occurrence: the component occurrence at the crumb, or
        /// the child occurrence of the entity under it. Without a crumb the id names the entity.
        /// Faces and edges are not entities.
        /// </summary>
        public ICadEntity FindEntityByCoreEntityId(CoreEntityId coreId)
        {
            // A null id and face or edge ids yield null here; FindFaceByCoreEntityId and
            // FindEdgeCurveByCoreEntityId handle those.
            if (coreId == null || coreId.EntityType == EntityType.Face || coreId.EntityType == EntityType.Edge)
                return null;
            if (!coreId.HasBreadcrumb)
                return EntityById(coreId.EntityId);

            var occurrence = OccurrenceByBreadcrumb(coreId.OccurrenceBreadcrumb);
            // When the type carries the component occurrence flag, the occurrence at the crumb is
            // the answer; otherwise the crumb locates the parent and the entity id picks its
            // child.
            if (occurrence == null || (coreId.EntityType & EntityType.ComponentOccurrence) != 0)
                return occurrence;
            return occurrence.ChildNodes.FirstOrDefault(c => c.ReferencedEntity?.Id == coreId.EntityId);
        }

        /// <summary>
        /// ParentId is the part id and EntityId the face pid; the result is null when the part is
        /// unknown.
        /// </summary>
        public ICadFace FindFaceByCoreEntityId(CoreEntityId coreId) => PartById(coreId.ParentId)?.FindFaceByPid(coreId.EntityId);

        public EdgeCurve FindEdgeCurveByCoreEntityId(CoreEntityId coreiId) => PartById(coreiId.ParentId)?.FindEdgeByPid(coreiId.EntityId);

        public IEnumerable<ICadComponentOccurrence> FindFacePartOccurrencesByCoreEntityId(CoreEntityId coreId) => PartOccurrencesOf(coreId);

        public IEnumerable<ICadComponentOccurrence> FindEdgePartOccurrencesByCoreEntityId(CoreEntityId coreId) => PartOccurrencesOf(coreId);

        /// <summary>
        /// The occurrence at the crumb, or every occurrence of the owning part.
        /// </summary>
        private IEnumerable<ICadComponentOccurrence> PartOccurrencesOf(CoreEntityId coreId)
        {
            if (coreId.HasBreadcrumb)
            {
                var occurrence = OccurrenceByBreadcrumb(coreId.OccurrenceBreadcrumb);
                // A crumb that leads nowhere gives an empty sequence rather than falling back to
                // all part occurrences.
                return occurrence == null ? Enumerable.Empty<ICadComponentOccurrence>() : new[] { occurrence };
            }
            return componentOccurrences.OfType<ICadPartOccurrence>().Where(o => o.ReferencedPart?.Id == coreId.ParentId).ToList();
        }

        public IFingerprintable FindFingerprintableByCoreEntityId(CoreEntityId coreId)
        {
            // Edges fall through to FindEntityByCoreEntityId, which returns null for them.
            if (coreId.EntityType == EntityType.Face)
                return FindFaceByCoreEntityId(coreId);
            return FindEntityByCoreEntityId(coreId);
        }

        #endregion Core entity ids

        #region Views

        /// <summary>
        /// The user views followed by the imported views; a new list on each call.
        /// </summary>
        public IList<INamedView> Views => userDefinedViews.Concat(ImportedViews).ToList();

        public IEnumerable<INamedView> UserDefinedViews => userDefinedViews;

        /// <summary>
        /// The views owned by components.
        /// </summary>
        public IEnumerable<INamedView> ImportedViews => Components.SelectMany(c => c.Views).Where(v => !userDefinedViews.Contains(v)).Distinct().ToList();

        /// <summary>
        /// The views of the root occurrence's view nodes, skipping nodes without a view; empty when
        /// there is no root occurrence.
        /// </summary>
        public IEnumerable<INamedView> ImportedTopLevelViews => rootOccurrence?.ViewNodes.Select(v => v.View).Where(v => v != null).ToList() ?? new List<INamedView>();

        /// <summary>
        /// Imported views first, then user views, which is the opposite order from Views.
        /// </summary>
        public IEnumerable<INamedView> TopLevelViews => ImportedTopLevelViews.Concat(userDefinedViews).ToList();

        public int TopLevelViewCount => TopLevelViews.Count();

        public bool IsTopLevelView(INamedView view) => TopLevelViews.Contains(view);

        /// <summary>
        /// Walks Views, so a user view marked default wins over an imported one; deleted views are
        /// never returned.
        /// </summary>
        public INamedView GetDefaultView() => Views.FirstOrDefault(v => v.IsDefault && !v.IsDeleted);

        /// <summary>
        /// When no view is the default, the first top-level imported view becomes it, else the
        /// first view.
        /// </summary>
        public void AutoAssignDefaultView()
        {
            // Does nothing if a usable default exists. Example: with no default and the root's
            // first view deleted, the next non-deleted top-level view is marked; with no top-level
            // views, the first non-deleted view in Views is. Other views' default flags are not
            // changed.
            if (GetDefaultView() != null)
                return;
            var view = ImportedTopLevelViews.FirstOrDefault(v => !v.IsDeleted) ?? Views.FirstOrDefault(v => !v.IsDeleted);
            if (view != null)
                view.IsDefault = true;
        }

        public void AddUserDefinedView(INamedView view)
        {
            // Adding a view already present does nothing.
            if (!userDefinedViews.Contains(view))
                userDefinedViews.Add(view);
        }

        /// <summary>
        /// Replaces the user view with the same ViewId, or adds the view.
        /// </summary>
        public void ReplaceUserDefinedView(INamedView view)
        {
            // Only the first view with that ViewId is replaced; a view with a new ViewId goes at
            // the end.
            int index = userDefinedViews.FindIndex(v => v.ViewId == view.ViewId);
            if (index < 0)
                userDefinedViews.Add(view);
            else
                userDefinedViews[index] = view;
        }

        public void RemoveUserDefinedView(int actionId)
        {
            // Removes every user view from that action, which may be several.
            userDefinedViews.RemoveAll(v => v.ActionId == actionId);
        }

        /// <summary>
        /// Orders the user views by the position of their action id in the array; views whose
        /// action is not listed go last, in their current order.
        /// </summary>
        public void SortUserDefinedViews(int[] actionIdSortOrder)
        {
            // Maps each action id to its first position in the array, so a repeated id uses its
            // earliest place.
            var order = actionIdSortOrder.Select((actionId, index) => new { actionId, index }).GroupBy(x => x.actionId).ToDictionary(g => g.Key, g => g.First().index);
            // Example: order [5, 2] with views from actions 2, 7 and 5, in that order, gives 5, 2,
            // 7; views tied on position keep their old order through ThenBy.
            var sorted = userDefinedViews.Select((view, index) => new { view, index })
                                         .OrderBy(x => order.TryGetValue(x.view.ActionId, out int position) ? position : int.MaxValue)
                                         .ThenBy(x => x.index)
                                         .Select(x => x.view)
                                         .ToList();
            userDefinedViews.Clear();
            userDefinedViews.AddRange(sorted);
        }

        /// <summary>
        /// "View n" with the lowest n that no view is named.
        /// </summary>
        public string GenerateNextViewName()
        {
            // Covers the names of both user and imported views. Example: with View 1 and View 3
            // taken, View 2 is returned.
            var names = new HashSet<string>(Views.Select(v => v.Name));
            int number = 1;
            while (names.Contains("View " + number.ToString(CultureInfo.InvariantCulture)))
                number++;
            return "View " + number.ToString(CultureInfo.InvariantCulture);
        }

        public INamedView GetViewByName(string viewName) => Views.FirstOrDefault(v => v.MatchesName(viewName));

        public INamedView GetViewById(ViewId id) => Views.FirstOrDefault(v => v.ViewId == id);

        public INamedView GetUserCreatedViewById(ViewId id) => userDefinedViews.FirstOrDefault(v => v.ViewId == id);

        public IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            return new EvaluatedNamedView(view, document, occurrenceIdToSubTreeMap);
        }

        public INamedView GetFirstViewContainingOccurrence(ICadOccurrence occurrence)
        {
            var subTrees = new Dictionary<int, ICadOccurrence[]>();
            // Each view is evaluated in turn, in Views order, and the first one that shows the
            // occurrence is returned, or null if none does.
            return Views.FirstOrDefault(v => new EvaluatedNamedView(v, document, subTrees).IsOccurrenceVisible(occurrence));
        }

        public INamedView GetAViewForGdtOccurrence(ICadGdtOccurrence gdtOccurrence) => GetFirstViewContainingOccurrence(gdtOccurrence);

        /// <summary>
        /// Balloon settings are not kept in this document.
        /// </summary>
        public IBalloon GetBalloonSettingsForBalloonGdtOccurrenceId(int gdtOccurrenceId) => null;

        /// <summary>
        /// For each occurrence that a user view shows, outside the subtrees of the given assembly
        /// occurrences, one view usage per view.
        /// </summary>
        public Dictionary<ICadEntity, List<EntityUsage>> GetOccurrenceUsagesIgnoringLegalCollapseViewsUnderSpecifiedAssemblyOccurrences(IEnumerable<ICadAssemblyOccurrence> assemblyOccurrences, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap)
        {
            // Ids of every occurrence below the given assembly occurrences, as
            // GetSubtreeOccurrences reports them; these are left out of the count.
            var ignored = new HashSet<int>(assemblyOccurrences.SelectMany(a => a.GetSubtreeOccurrences(occurrenceIdToSubTreeMap)).Select(o => o.Id));
            var usages = new Dictionary<ICadEntity, List<EntityUsage>>();
            // Only user views are evaluated; imported views add no usages.
            foreach (var view in userDefinedViews)
            {
                var evaluated = new EvaluatedNamedView(view, document, occurrenceIdToSubTreeMap);
                foreach (var entity in evaluated.GetAllVisibleOccurrences().Where(e => !ignored.Contains(e.Id)))
                {
                    if (!usages.TryGetValue(entity, out var list))
                        usages[entity] = list = new List<EntityUsage>();
                    // Each view adds one usage naming that view, so an occurrence shown in two
                    // views has two usages.
                    list.Add(new EntityUsage(EntityUsageType.View, new LinkingText(view.Name)));
                }
            }
            return usages;
        }

        #endregion Views

        #region Animations

        private readonly List<IEvaluatedAnimationSequence> animations = new List<IEvaluatedAnimationSequence>();

        /// <summary>
        /// A read-only wrapper over the live list, so later changes show through it.
        /// </summary>
        public IList<IEvaluatedAnimationSequence> Animations => animations.AsReadOnly();

        public int AnimationCount => animations.Count;

        /// <summary>
        /// The sequence is evaluated against this document (EvaluatedAnimationSequence).
        /// </summary>
        public void AddAnimation(IAnimationSequence animationSequence)
        {
            // Always appends, even when a sequence with the same id exists; ReplaceAnimation is
            // the way to avoid duplicates.
            animations.Add(new EvaluatedAnimationSequence(animationSequence, document));
        }

        public void ReplaceAnimation(IAnimationSequence animationSequenceReplacement)
        {
            // Replaces the first sequence with the same id in place, keeping its position;
            // otherwise the sequence is appended.
            int index = animations.FindIndex(a => a.Id == animationSequenceReplacement.Id);
            if (index < 0)
                AddAnimation(animationSequenceReplacement);
            else
                animations[index] = new EvaluatedAnimationSequence(animationSequenceReplacement, document);
        }

        public void RemoveAnimation(AnimationSequenceId animationSequenceId)
        {
            animations.RemoveAll(a => a.Id == animationSequenceId);
        }

        /// <summary>
        /// Sequences not in the order keep their places after those that are.
        /// </summary>
        public void OrderAnimations(List<AnimationSequenceId> order)
        {
            // Example: sequences a, b, c with order [c, a] give c, a, b; OrderBy is stable, so
            // unlisted sequences keep their relative order.
            var ordered = animations.OrderBy(a => order.IndexOf(a.Id) < 0 ? int.MaxValue : order.IndexOf(a.Id)).ToList();
            animations.Clear();
            animations.AddRange(ordered);
        }

        /// <summary>
        /// The target document's product evaluates the same sequences against its own tree.
        /// </summary>
        public void CopyAnimationSequencesForCollapse(ICadDocument targetDocument)
        {
            // Only EvaluatedAnimationSequence objects are copied, through their Source; each
            // replaces by id in the target, so copying twice does not duplicate it.
            foreach (var sequence in animations.OfType<EvaluatedAnimationSequence>())
                targetDocument.GetProduct().ReplaceAnimation(sequence.Source);
        }

        public IEvaluatedAnimationSequence GetAnimation(AnimationSequenceId animationSequenceId) => animations.FirstOrDefault(a => a.Id == animationSequenceId);

        /// <summary>
        /// 0 when no sequence has the id.
        /// </summary>
        public int GetAnimationFrameCount(AnimationSequenceId animationSequenceId) => GetAnimation(animationSequenceId)?.FrameCount ?? 0;

        /// <summary>
        /// Also 0 when the sequence is of another evaluated type.
        /// </summary>
        public int GetAnimationUpdateCount(AnimationSequenceId animationSequenceId) => (GetAnimation(animationSequenceId) as EvaluatedAnimationSequence)?.UpdateCounter ?? 0;

        public IEvaluatedAnimationFrame GetAnimationFrameById(AnimationSequenceId animationSequenceId, ViewId containedViewId) =>
            GetAnimation(animationSequenceId)?.FirstOrDefault(f => f.OriginalView.ViewId == containedViewId);

        /// <summary>
        /// Searches the frames of all sequences in order and returns the first whose original view
        /// has that id.
        /// </summary>
        public IEvaluatedAnimationFrame GetAnimationFrameById(ViewId containedViewId) =>
            animations.SelectMany(a => a).FirstOrDefault(f => f.OriginalView.ViewId == containedViewId);

        public INamedView GetOriginalAnimationFrameById(ViewId containedViewId) => GetAnimationFrameById(containedViewId)?.OriginalView;

        #endregion Animations

        #region Attributes

        /// <summary>
        /// Registers the imported attribute on the entity's type and returns its id; the first data
        /// type registered for an id is kept.
        /// </summary>
        public DynamicAttributeId AddImportedAttributeValue(ICadEntity objectContext, DynamicAttributeId attributeName, Type dataType, int importingActionId, IEnumerable<DynamicAttributeId> potentialConflicts)
        {
            // The attribute name passed in is returned unchanged.
            ImportedDataConnector.Instance.RegisterImportedAttribute(objectContext.ObjectType, attributeName, dataType, importingActionId);
            return attributeName;
        }

        public object GetOfflineValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            // Null when the object is not a CadDocEntity.
            return (nativeAndDynamicObjectContext as CadDocEntity)?.GetOfflineAttributeValue(attributeId);
        }

        /// <summary>
        /// Sets the value through the object's attribute type and drops the offline value held
        /// for it.
        /// </summary>
        public void SetOfflineAttributeValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object attributeValue)
        {
            // Objects that are not entities pass -1 as the action id; the value is set before the
            // offline value is dropped.
            nativeAndDynamicObjectContext.SetAttributeValue(attributeId, attributeValue, (nativeAndDynamicObjectContext as ICadEntity)?.ActionId ?? -1);
            (nativeAndDynamicObjectContext as CadDocEntity)?.RemoveOfflineAttributeValue(attributeId);
        }

        /// <summary>
        /// Keeps the current values of every attribute of every entity as their original values.
        /// </summary>
        public void PreserveAttributeValues()
        {
            // Includes the workspace; each entity preserves every attribute its type defines.
            foreach (var entity in new[] { document.Workspace }.Concat(AllEntities))
                entity.PreserveAttributeValues(entity.ObjectType.Attributes.Select(a => a.Id).ToArray());
        }

        public void PreserveOccurrenceAttributesIfNeeded()
        {
            // Covers every component and child occurrence, with every attribute id of its type;
            // definitions and the workspace are not touched.
            foreach (var occurrence in componentOccurrences.Cast<ICadEntity>().Concat(childOccurrences))
                occurrence.PreserveAttributeValues(occurrence.ObjectType.Attributes.Select(a => a.Id).ToArray());
        }

        public void AssociateActionIdWithFormatId(int actionId, FormatId formatId)
        {
            // A later association for the same action replaces the earlier one.
            actionIdToFormatId[actionId] = formatId;
        }

        /// <summary>
        /// Only the workspace type has a top-level object; any other type id gives null.
        /// </summary>
        public IDynamicObject GetTopLevelObject(DynamicObjectTypeId objectTypeId) =>
            objectTypeId == StandardDynamicObjectTypes.WorkspaceType.Id ? document.Workspace : null;

        /// <summary>
        /// The entities of the type that are not deleted.
        /// </summary>
        public IEnumerable<IDynamicObject> GetDynamicObjectCollectionForExport(DynamicObjectTypeId dynamicObjectTypeId)
        {
            // The workspace is a candidate too; the type id must match exactly, and
            // ProductSearcher decides what counts as deleted.
            return new[] { document.Workspace }.Concat(AllEntities)
                                               .Where(e => e.ObjectType.Id == dynamicObjectTypeId && !ProductSearcher.IsDeleted(e))
                                               .Cast<IDynamicObject>()
                                               .ToList();
        }

        /// <summary>
        /// As for export, leaving out occurrences inside collapsed assemblies.
        /// </summary>
        public IEnumerable<IDynamicObject> GetDynamicObjectCollectionForEditingSession(DynamicObjectTypeId dynamicObjectTypeId)
        {
            // Occurrences hidden by a collapsed assembly are dropped, while other object kinds
            // pass through.
            return GetDynamicObjectCollectionForExport(dynamicObjectTypeId).Where(o => !(o is ICadOccurrence occurrence && occurrence.IsCoveredByCollapseAssembly)).ToList();
        }

        #endregion Attributes

        #region Queries

        public IEnumerable<QueryInfo> Queries => queries;

        public void ReplaceQueryInfo(IEnumerable<QueryInfo> queryInfoReplacement)
        {
            // The replacement is materialised before clearing, so passing in the current Queries
            // still works.
            var replacement = queryInfoReplacement.ToList();
            queries.Clear();
            queries.AddRange(replacement);
        }

        public void SetQueryRefreshWarning(int queryId, string message)
        {
            // One warning per query; a later warning replaces the earlier one.
            queryWarnings[queryId] = message;
        }

        public void ResetAllQueryRefreshWarnings()
        {
            queryWarnings.Clear();
        }

        /// <summary>
        /// Null when the query has no warning.
        /// </summary>
        public string GetQueryWarning(int queryId) => queryWarnings.TryGetValue(queryId, out var message) ? message : null;

        #endregion Queries

        #region Planning and document data

        /// <summary>
        /// Without a process plan from the recipe, one with no table and no assignments. The
        /// planning stays with the process that made it; a translation has no use for it.
        /// </summary>
        [field: NonSerialized]
        public ProcessPlanningInfo ProcessPlanning { get; set; } = NoProcessPlanning();

        /// <summary>
        /// A fresh empty plan on each call, with an invalid attribute id, no table and no
        /// assignments.
        /// </summary>
        private static ProcessPlanningInfo NoProcessPlanning() =>
            new ProcessPlanningInfo(DynamicAttributeId.InvalidId, null, new Dictionary<LinkingText, ProcessStepEvaluatedAdditionalSceneInfo>());

        [field: NonSerialized]
        public InspectionPlanningInfo InspectionPlanning { get; set; }

        public int DocumentCount => document.DocumentCount;

        /// <summary>
        /// Instances, queries and animations alone do not count as data.
        /// </summary>
        public bool HasAnyData => parts.Count > 0 || assemblies.Count > 0 || userDefinedViews.Count > 0;

        #endregion Planning and document data
    }
}
