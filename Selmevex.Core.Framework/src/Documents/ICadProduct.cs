using Selmevex.Core.Framework.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Document-wide registry of parts, assemblies, instances, occurrences, annotations, views and
    /// animations, and the entry point for id, name and fingerprint lookups.
    /// </summary>
    public interface ICadProduct :  
                                    IHideableEntityProvider,
                                    IFastEntityProvider
        
    {
        #region Events
        /// <summary>
        /// This fires with an event argument containing the occurrence id. This is fired by an Assembly (the root assembly or a collapsed
        /// assembly).
        /// </summary>
        event EventHandler<EntityIdEventArgs> OccurrenceAdded;
        /// <summary>
        /// Fires when an occurrence leaves the tree; the argument type differs from OccurrenceAdded
        /// so removal details can be passed.
        /// </summary>
        event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;
        /// <summary>
        /// Fires after the root occurrence is rebuilt, so handlers holding occurrence references
        /// should refresh them.
        /// </summary>
        event EventHandler<EventArgs> RootOccurrenceCreated;

        //Assembly reports its owned later and param is its Id.
        event EventHandler<EntityIdEventArgs> DagEntityAdded;
        /// <summary>
        /// Counterpart of DagEntityAdded; the argument carries the id of the removed entity.
        /// </summary>
        event EventHandler<EntityIdEventArgs> DagEntityRemoved;
        #endregion
        
        #region Geometry
        //---------------------------------------------------Direct Access--------------------------------------
        IEnumerable<ICadEntity> AllEntities { get; }
        /// <summary>
        /// Same as AllEntities minus occurrences, for callers that only need the persistent
        /// definitions.
        /// </summary>
        IEnumerable<ICadEntity> AllEntitiesExceptOccurrences { get; }

        //---------------------------------------------------Legacy Parts---------------------------------
        /// <summary>
        /// Parts stores all the actual data.  The part may also contains a high resolution triangulation.
        /// </summary>
        IEnumerable<ICadPart> Parts { get; }
        /// <summary>
        /// Registers the part with the document's part list; RemovePart undoes it.
        /// </summary>
        void AddPart(ICadPart part);
       
        //---------------------------------------------------GDTs ------------------------

        /// <summary>
        /// GdtAnnotations store PMI on parts located in an assembly.  GDTs are referenced directly from the
        /// occurance data structure.  They are interpreted in engine code and also
        /// uploaded to mojotojo.
        /// </summary>
        IEnumerable<ICadGdtAnnotation> GdtAnnotations { get; }
        /// <summary>
        /// Overlay text boxes are stored beside GDT annotations and looked up with
        /// FindOverlayTextBoxByFingerprint.
        /// </summary>
        IEnumerable<ICadOverlayTextBox> OverlayTextBoxes { get; }

        /// <summary>
        /// Filters out deleted annotations; GdtAnnotations still yields them.
        /// </summary>
        IEnumerable<ICadGdtAnnotation> GdtAnnotationsNotDeleted { get; }

        /// <summary>
        /// Supplemental geometry stores auxiliary spatial data that assemblies may have. SG is referenced
        /// directly from the occurance data structure. They are not interpreted in engine code but are also
        /// uploaded to mojotojo.
        /// </summary>
        IEnumerable<ICadSupplementalGeometry> SupplementalGeometry { get; }
        /// <summary>
        /// Filters out deleted supplemental geometry; SupplementalGeometry still yields it.
        /// </summary>
        IEnumerable<ICadSupplementalGeometry> SupplementalGeometryNotDeleted { get; }
        #endregion

        //--------------------------------Shared Geometry Topology ------------------------
        void RemoveComponentsAndDanglingInstances(HashSet<int> componentIds);
        
        //--------------------------------Shared Geometry Topology ------------------------
       
        /// <summary>
        /// Remove part from the part list.
        /// </summary>
        void RemovePart(ICadPart part);

        /// <summary>
        /// Count of parts.  If this is zero then there is nothing to export.
        /// </summary>
        int PartCount { get;  }

        /// <summary>
        /// A non-deleted component is either a live part or a live instance.
        /// Parts are accessed by ComponentById.
        /// </summary>
        int ComponentsNotDeletedCount { get; }
        #region occurrences
        /// <summary>
        /// Occurrences are access by part Id.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> Occurrences { get; }

        /// <summary>
        /// Access all the live part occurrences.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> OccurrencesNotDeleted { get; }

        /// <summary>
        /// Counts every occurrence, deleted ones included, matching Occurrences rather than
        /// OccurrencesNotDeleted.
        /// </summary>
        int OccurrenceCount { get; }
        #endregion
        #region Assemblies
        /// <summary>
        /// Get a list of all the assemblies.
        /// </summary>
        IEnumerable<ICadAssembly> Assemblies { get; }
        /// <summary>
        /// Registers an assembly; RemoveAssembly is the inverse and does no occurrence cleanup.
        /// </summary>
        void AddAssembly(ICadAssembly assembly );

        /// <summary>
        ///  Can be used only with guaranteed valid assemblies because it does not
        /// clean up anything regarding occurrences.  
        /// </summary>
        void RemoveAssembly(ICadAssembly assembly);
        
        /// <summary>
        /// Count of assemblies.  If this is zero then there is nothing to export.
        /// </summary>
        int AssemblyCount { get; }
        #endregion
        #region Instances
        /// <summary>
        /// Instances is used internally to create assemblies.  Only the root asesmbly can be accessible inside
        /// the current assembly.  The parameter is the list of components (parts and instances) present in the design editor.  An instance
        /// that has been collapsed is set to deleted and is not in the list.  It is abnormal for assemblies to be set to deleted 
        /// as they are needed to access contain valid part occurrences.
        /// </summary>
        IEnumerable<ICadInstance> Instances { get; }

        /// <summary>
        /// Get all the instances that are not deleted.
        /// This will return an empty list indicating no instances.
        /// This is an alias to ComponentNotDeleted and is used here for
        /// performance enhancement and historical reasons.
        /// </summary>
        IEnumerable<ICadInstance> InstancesNotDeleted { get; }

        /// <summary>
        /// Registers an instance; RemoveInstance is the inverse and requires a valid instance.
        /// </summary>
        void AddInstance(ICadInstance instance);
        
        /// <summary>
        /// Low-level interface to remove an instance from the list.  Can only be called with guaranteed valid instances.
        /// </summary>
        void RemoveInstance(ICadInstance instance);

        /// <summary>
        /// Count of instances.  If this is zero then there is nothing to export.
        /// </summary>
        int InstanceCount { get; }
        #endregion

        #region Hierachy Referencing
        /// <summary>
        /// A special occurrence data structure is used for storing reconstructed 
        /// component assembly data and transient occurrences.
        /// </summary>
        ICadAssemblyOccurrence RootOccurrence { get; }


        /// <summary>
        /// A document contains one and only one root assembly that for UX purposes is presented as the top level.
        /// </summary>
        ICadAssembly RootAssembly { get; set; }

        /// <summary>
        /// This method is used to return the root occurrence that defines the top level component in a graph.
        /// </summary>
        ICadComponentOccurrence RootOccurrenceForExport { get; }


        /// <summary>
        /// The root component of a document defines the top-level component in a graph.  It potentially contains all the non-collapsed
        /// hierarchy in a document.  This method sets the reference to the root component of a document, either to the root part of the
        /// root assembly.
        /// </summary>
        /// <remarks>Used by Solidworks to determine work plane position.</remarks>
        ICadDagComponent RootComponentForExport { get; }
        #endregion

        #region Named Views
        /// <summary>
        /// List of views contained in the document.
        /// </summary>
        IList<INamedView> Views { get; }

        /// <summary>
        /// Users can assign correct names for all legacy importers. This
        /// method examines the place where names are held for a user to be
        /// to name a CAD view.
        /// </summary>
        IEnumerable<INamedView> UserDefinedViews { get; }

        /// <summary>
        /// Returns the list of views from importers that are not user defined.
        /// </summary>
        IEnumerable<INamedView> ImportedViews { get; }

        /// <summary>
        /// Extracts the views that are not contained in another view.
        /// </summary>
        IEnumerable<INamedView> ImportedTopLevelViews { get; }

        /// <summary>
        /// An enumerable of all the top-level views in the document.  This collection is constructed by iterating over
        /// the view occurrences on the root-level occurrence.
        /// </summary>
        IEnumerable<INamedView> TopLevelViews { get; }

        /// <summary>
        /// Fetch a fast count of the views.
        /// </summary>
        int TopLevelViewCount { get; }

        /// <summary>
        /// Check for set membership of views in TopLevelViews.
        /// </summary>
        bool IsTopLevelView(INamedView view);

        /// <summary>
        /// Some document types have the idea of a default view that should be used in situations like generating HTML... try to
        /// use this view.
        /// </summary>
        INamedView GetDefaultView();
        #endregion
        #region Lookup By Fingerprint
        /// <summary>
        /// Return all the parts and instances that have been created or read in.  Can be useful for tests.
        /// </summary>
        IEnumerable<ICadDagComponent> Components { get; }


        /// <summary>
        /// Returns Enumerable of non-deleted components.
        /// </summary>
        IEnumerable<ICadDagComponent> ComponentsNotDeleted { get; }

        /// <summary>
        /// Find a component by its Id.  This is used for instances, but parts can be find using PartById and
        /// instances can be access using InstanceById.  Occurrences can be access using OccurrencesById.  See also
        /// ComponentById().
        /// </summary>
        ICadDagComponent ComponentById(int componentId);

        /// <summary>
        /// Return access to a ICadPart based on is Id that is stored in the CoreStructures dynamic structure.
        /// </summary>
        ICadPart PartById(int partId);

        /// <summary>
        /// Lookup a part by its name in the tables.
        /// </summary>
        ICadPart PartByName(string name);

        /// <summary>
        /// Lookup a specific instance of a part by name and count.   Count ranges from 0 to N (0 - for the first part,
        /// 1 - for the second, etc)
        /// </summary>
        ICadPart PartByNameAndCount(string name, int nameIndex);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadPart PartByNameUnique(string name);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadPart PartByPublishedNameUnique(string name);

        /// <summary>
        /// This method searches our map tables for a fingerprint and returns a part if it is found.  
        /// Otherwise it returns null.
        /// </summary>
        ICadPart FindPartByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// This method searches our map tables for a fingerprint and returns a part if it is found.  
        /// Otherwise it returns null.
        /// </summary>
        ICadEntity FindGdtByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// This method searches our map tables for a fingerprint and returns a part if it is found.  
        /// Otherwise it returns null.
        /// </summary>
        ICadEntity FindOverlayTextBoxByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Find an assebly by its id number.
        /// </summary>
        ICadAssembly AssemblyById(int assemblyId);

        /// <summary>
        /// Lookup an assembly by its name in the tables.
        /// </summary>
        ICadAssembly AssemblyByName(string name);

        /// <summary>
        /// Lookup a specific instance of a part by name and count.   Count ranges from 0 to N (0 - for the first part,
        /// 1 - for the second, etc)
        /// </summary>
        ICadAssembly AssemblyByNameAndCount(string name, int nameIndex);

        /// <summary>
        /// Tells apart same-named assemblies by the action that created them, for example separate
        /// imports of the same file.
        /// </summary>
        ICadAssembly AssemblyByNameAndActionId(string name, int actionId);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadAssembly AssemblyByNameUnique(string name);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadAssembly AssemblyByPublishedNameUnique(string name);

        /// <summary>
        /// This method searches our map tables for a fingerprint and returns a part if it is found.  
        /// Otherwise it returns null.
        /// </summary>
        ICadAssembly FindAssemblyByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Find an instance by its id number.
        /// </summary>
        ICadInstance InstanceById(int instanceId);


        /// <summary>
        /// Lookup a specific instance of a part by name.  The count mode is a better way of looking up instances.
        /// </summary>
        ICadInstance InstanceByName(string name);

        /// <summary>
        /// Lookup a specific instance of a part by name and count.   Count ranges from 0 to N (0 - for the first part,
        /// 1 - for the second, etc)
        /// </summary>
        ICadInstance InstanceByNameAndCount(string name, int nameIndex);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadInstance InstanceByNameUnique(string name);

        /// <summary>
        /// If there are duplicate names, return null.  This method will not return null if the
        /// name count is 1.
        /// </summary>
        ICadInstance InstanceByPublishedNameUnique(string name);

        /// <summary>
        /// This method searches our map tables for a fingerprint and returns a instance if it is found.  
        /// Otherwise it returns null.
        /// </summary>
        ICadInstance FindInstanceByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Occurrences are conceptually different from instances that they are not simply contain an instance
        /// and an id number that defines an instantiation of a node a lot in an assembly.  They have a lifetime
        /// that is independent of instances (re-used for subsequent imports).
        /// </summary>
        ICadComponentOccurrence OccurrenceById(int occurrenceId);

        /// <summary>
        /// This method will find anmatching part occurrence given the breadcrumb.  The method will also fix up the breadcrumb occurrence ids
        /// 0 to indicate top level occurrences.  This occures when new parts are saved without any assembly only having a single top level part.
        /// </summary>
        ICadComponentOccurrence OccurrenceByBreadcrumb(IList<int> path);

        /// <summary>
        /// lookup occurrence by name
        /// </summary>
        ICadComponentOccurrence OccurrenceByName(string name);

        //------ Fingerprint Marketplace-------------------------------------
        //will mutate fingerprint for you if you did not ask and you return IsMatch
        //for a consistency with world construction!!!!!!!!!!
        ICadFace FaceByFingerprint(FaceFingerprint dualFingerprint, out EFingerprintMatchCodes outCode);

        /// <summary>
        /// Clear the document so that new content can be created.
        /// 
        /// Resets the fingerprint maps and event handlers.
        /// 
        /// Disposes of and clears the parts & instances stored in this doc.
        /// 
        /// The root data structure occurrences (both dag and non dag) are cleared and disposed.  NOTE occurrences
        /// will be completely rebuilt upon next occ engine query.
        /// </summary>
        void Clear();

        /// <summary>
        /// When all the parts are in place, this method is used to rebuild the occurrence tree from scratch.  The occurrence
        /// tree is used to define the top-level occurrence and all the generated occurrence trees that are descendents of the various
        /// assemblies present in the document.  Plus finding and building the local helper fields.
        /// </summary>
        void RebuildOccurrenceTree();

        /// <summary>
        /// Do not use this method unless you are trying to create a backward compatible V:0 serializer.
        /// Recomputes the occurrence transform tree, but leave the occurrences in all their resolved overriden styled state.
        /// 
        /// V:6 SerDoc has an overload that will create new occurrences from scratch.  For more information see
        /// RefreshWorldTransforms().
        /// </summary>
        void RefreshOccurrenceTree();

        /// <summary>
        /// Given a fingerprint that identifies any entity object, try to find the object in the document.
        /// The entity information can be either instance or occurrences, parts, assemblies, supplemental
        /// geometry, view occurrences, etc, depending on the data structure we hold per et.
        /// Faces and gdt annotations are a special case.
        /// 
        /// Faces are not entities in ray-cad anymore as they are held inside of the tristrips of parts.  This method
        /// will resolve any change to the fingerprint and mutate it to take advantage of the v:5 scheme that allows us
        /// to have different import methods.
        /// 
        /// When looking for a gdt annotation, you need to specify the parent component to find (0 is your left-toe!).
        /// Gdts can only live on parts & assemblies, and we've got this problem again:
        /// In c00x.pfm PMI can be on top-level parts globally, TL assemblies globally, or the local top-level, since we have
        /// the idea of 'collapsed assemblies'.
        /// 
        /// So... you have to search that 'pile o' assemblies, from global to local col. asys.
        /// 
        /// DO NOT USE A BASIC FINGERPRINT and assume 'as is'!  Use the return value to initialize the
        /// fingerprint that you hold on to!
        /// 
        /// Notice that this is a low-level method that is not designed to be as fast as ComponentById().
        /// </summary>
        ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Lookup the CoreEntityId to find its most recent owner(child-esque) fingerprint.
        /// </summary>
        ICadEntity FindEntityByCoreEntityId(CoreEntityId coreId);

        /// <summary>
        /// Find a face for a given COREENTITYID.  Faces are always associated with parts and their meshes.
        /// </summary>
        ICadFace FindFaceByCoreEntityId(CoreEntityId coreId);

        /// <summary>
        /// This method looks up an edge curve(a line from a cad packagge) based on a CoreEntityId.  May the source be with you!!
        /// </summary>
        EdgeCurve FindEdgeCurveByCoreEntityId(CoreEntityId coreiId);


        /// <summary>
        /// Find all the parts with this face
        /// </summary>
        IEnumerable<ICadComponentOccurrence> FindFacePartOccurrencesByCoreEntityId(CoreEntityId coreId);

        /// <summary>
        /// Find all the parts with this edge
        /// </summary>
        IEnumerable<ICadComponentOccurrence> FindEdgePartOccurrencesByCoreEntityId(CoreEntityId coreId);

        /// <summary>
        /// Given a fingerprint that identifies any dag base object, try to find the object in the document.
        /// See the notes for FindEntityByFingerprint in regards to fingerprint mutation, gdts, etc and varants.
        /// 
        /// Notice that this is a low-level method that is not designed to be as fast as ComponentById().
        /// </summary>
        ICadDagBase DagEntityByFingerprint(ICoreFingerprint fingerprint);

        /// <summary>
        /// Given a fingerprint that identifies an entity, try to find it in the document.
        /// See the notes for FindEntityByFingerprint in regards to fingerprint mutation, gdts, etc and varants.
        /// Returns the match code.
        /// Notice: This method could leave the fingerprint in a malformed state, esp fingerprints that hold various instance paths,
        /// so always use this at top-level guarded by either a BeginTransaction, or the fingerprint's Backup method. (when used by this
        /// method, Restore() always returns to good state).
        /// </summary>
        ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint, out EFingerprintMatchCodes outCode);
        #endregion Lookup By Fingerprint

        #region Memory Roach
        /// <summary>
        ///  Remove all the entities from the document.  This is used in a clear context operation.  We don't reset counters (yet?)
        /// The caller is responsible for either deleting parts or re-using them with a newWorldTransform importer.  Also the caller is responsible for
        /// deleting or what not the occurrences.
        /// </summary>
        void Purge(IList<ICadEntity> deadEntities, int actionId);
        #endregion

        #region Build Occurrence Tree
        /// <summary>
        /// Creates a view owned by ownerComponent and stamps it with the creating action id so the
        /// action can later be undone or filtered.
        /// </summary>
        INamedView CreateNamedView(string name, RenderMode renderMode, int creatingActionId, ICadDagComponent ownerComponent);

        /// <summary>
        /// Create an assembly and assign it to the root occurrence.  This method will dispose of
        /// an root assembly it currently has, so please don't use any references to that assembly.
        /// </summary>
        ICadAssembly CreateRootAssembly();

        /// <summary>
        /// Create a root assembly and force set its Id to the incomung Id number.
        /// Dispose of an root assembly it currently has, so please don't use any references to that assembly.
        /// </summary>
        ICadAssembly CreateRootAssemblyAndForceSetId(int id);

        /// <summary>
        /// Create a new part and add it to the document.  This method will take care of generating
        /// the graphic ids.
        /// </summary>
        ICadPart CreateCadPart();

        /// <summary>
        /// Create a new part.  If id is non-nullable generate the integer, e.g. from clipboard serialization
        /// </summary>
        ICadPart CreateCadPart(int? id);

        /// <summary>
        /// Create an new assembly.
        /// </summary>
        ICadAssembly CreateCadAssembly();

        /// <summary>
        /// Create an assembly that is sequenced in to the data.
        /// </summary>
        ICadInstance CreateCadInstance();
        #endregion Build Occurrence Tree

        /// <summary>
        /// Copy counterpart of CreateCadPart; the copy gets the new names and action id, and
        /// copyAll selects a full rather than partial copy.
        /// </summary>
        ICadPart CopyCadPart(ICadPart sourcePart, string newName, string newPublishedName, int newActionId, bool copyAll);

        #region Copy
        /// <summary>
        /// Copy and add assembly to the graph structure.
        /// </summary>
        ICadAssembly CopyOriginalAssembly(ICadAssembly sourceAssembly, bool copyAll);

        /// <summary>
        /// Perform a shallow copy.  This function creates a new document and references all the entities in the
        /// source document.  This method will NULL ourselves.  This is useful during initial setup of a document and/or
        /// publishers and a bit unsafe if randomly used in the engine.
        /// </summary>
        ICadDocument ShallowCopy(bool copyUserDefinedViewsAndAnimationsAndProcessPlanAndOverrideColors);
        #endregion
        
        #region Collapse/Expand Engine Support
        /// <summary>
        /// Lists every occurrence that refers to the component with this entity id; one shared part
        /// can have many.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> GetOccurrencesForEntity( int entityId);
        /// <summary>
        /// Count of GetOccurrencesForEntity, so callers can skip building the sequence.
        /// </summary>
        int GetOccurrenceCountForEntity(int entityId);
        /// <summary>
        /// Returns one occurrence when any will do; which one counts as first depends on the
        /// implementation.
        /// </summary>
        ICadComponentOccurrence GetFirstOccurrenceOfEntity(int entityId);
        #endregion

        #region Instance Part Indirect Helpers
        /// <summary>
        /// Given an instance, calculate the parent assembly.  Returns null if the
        /// instance is not found in the graph.
        /// </summary>
        ICadAssembly FindParentAssembly(ICadInstance instance);
        #endregion

        #region Query Engine Support
        /// <summary>
        /// Given a name, find all associated occurrences.
        /// </summary>
        List<ICadEntity> OccurrencesWithName(string name);
        #endregion

        #region Fingerprint Accounting
        /// <summary>
        /// Fingerprints can change form during lookup, so compare through this rather than by
        /// equality of the fingerprint objects.
        /// </summary>
        bool DoBothFingerprintsReferToTheSameEntity(ICoreFingerprint fp1, ICoreFingerprint fp2);
        #endregion

        #region Named Views
        /// <summary>
        /// Adds a user-defined view; these are kept apart from ImportedViews.
        /// </summary>
        void AddUserDefinedView(INamedView view);
        /// <summary>
        /// Replaces the user-defined view that matches the given view.
        /// </summary>
        void ReplaceUserDefinedView(INamedView view);
        /// <summary>
        /// User-defined views are keyed by the action id that created them.
        /// </summary>
        void RemoveUserDefinedView(int actionId);
        /// <summary>
        /// Reorders the user-defined views to follow the given action ids in order.
        /// </summary>
        void SortUserDefinedViews(int[] actionIdSortOrder);
        #endregion

        #region Name Index Support
        /// <summary>
        /// Rebuilds the name index that FindIndexOfName reads; call it after names or membership
        /// change, or lookups can be stale.
        /// </summary>
        void RebuildFastNameIndex();
        /// <summary>
        /// Drops the name index; FindIndexOfName needs RebuildFastNameIndex before use again.
        /// </summary>
        void ClearFastNameIndex();
        /// <summary>
        /// Returns the entity's position among same-named entities, the index expected by the
        /// ByNameAndCount lookups (0 for the first).
        /// </summary>
        int FindIndexOfName(ICadDagBase entity);
        #endregion

        #region Find Counterpart
        /// <summary>
        /// Finds the occurrence in this document that corresponds to one from another document, for
        /// example after ShallowCopy.
        /// </summary>
        ICadComponentOccurrence FindMatchingOccurrence(ICadComponentOccurrence otherOccurrence);
        #endregion


        #region Layers
        /// <summary>
        /// Names of the layers present in the document.
        /// </summary>
        IEnumerable<string> Layers { get; }
        #endregion

        #region Animations
        /// <summary>
        /// Ordering follows OrderAnimations; change the set through AddAnimation, RemoveAnimation
        /// and ReplaceAnimation.
        /// </summary>
        IList<IEvaluatedAnimationSequence> Animations { get; }
        /// <summary>
        /// Produces a view name not yet in use, for naming new views.
        /// </summary>
        string GenerateNextViewName();
        /// <summary>
        /// Returns the view with this name.
        /// </summary>
        INamedView GetViewByName(string viewName);
        /// <summary>
        /// Returns the view with this id.
        /// </summary>
        INamedView GetViewById(ViewId id);

        /// <summary>
        /// Only user created views can ALSO be animation frames (eg. firstview = base, and animation frame1, frame2), NEVER the reverse
        /// </summary>
        INamedView GetUserCreatedViewById(ViewId id);

        /// <summary>
        /// Evaluate an animation frame, given the collapse state (subtrees)
        /// </summary>
        IEvaluatedNamedView GenerateEvaluatedNamedView(INamedView view, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap);

        /// <summary>
        /// Add a new animation, but only if the named view has changed due to an operation such as hide/show/trans; the caller should
        /// support copy-on-write if need be ie. the doc takes owernship of the animation, so protect the caller (engines!)
        /// </summary>
        void AddAnimation(IAnimationSequence animationSequence);

        /// <summary>
        /// Remove the named animation sequence
        /// </summary>
        void RemoveAnimation(AnimationSequenceId animationSequenceId);

        /// <summary>
        /// Replace the named animation sequence, and evaluate a new collapse state on all occurrences
        /// </summary>
        void ReplaceAnimation(IAnimationSequence animationSequenceReplacement);

        /// <summary>
        /// Given an ordered list of animation sequence ids the document is responsible for reordering
        /// the animation sequences to match.
        /// </summary>
        void OrderAnimations(List<AnimationSequenceId> order);

        /// <summary>
        /// Get a sequence by id
        /// </summary>
        IEvaluatedAnimationSequence GetAnimation(AnimationSequenceId animationSequenceId);

        /// <summary>
        /// Get the count of frames in the given sequence
        /// </summary>
        int GetAnimationFrameCount(AnimationSequenceId animationSequenceId);

        /// <summary>
        /// Get the count of updates (sequence changes) owned by the animation sequence (essentially the histogram of named views by animation sequence, which may be different than the 'frames' at runtime)
        /// </summary>
        int GetAnimationUpdateCount(AnimationSequenceId animationSequenceId);

        /// <summary>
        /// Check if we have valid base substory; if so manually construct the animations.
        /// </summary>
        void CopyAnimationSequencesForCollapse(ICadDocument targetDocument);
        /// <summary>
        /// Get a specific named view frame of a sequence
        /// </summary>
        IEvaluatedAnimationFrame GetAnimationFrameById(AnimationSequenceId animationSequenceId, ViewId containedViewId);
        /// <summary>
        /// Searches every sequence for the frame holding this view, for when the sequence id is not
        /// known.
        /// </summary>
        IEvaluatedAnimationFrame GetAnimationFrameById(ViewId containedViewId);
        /// <summary>
        /// Returns the unevaluated named view behind the frame rather than its evaluated form.
        /// </summary>
        INamedView GetOriginalAnimationFrameById(ViewId containedViewId);
        #endregion

        #region Load LDIF Support
        /// <summary>
        /// Temporarily puts the attribute value into soft storage as a Named Attribute Attachment; once other things are loaded this is promoted to local data storage
        /// It does not infect the doc's dirty flag!
        /// Use when reading ldif -never during Fmp reads, where everything must be 100% accounted for!
        /// 
        /// Returns the attribute id handed to it by the doc.
        /// 
        /// Note: there is no need to deal in attribute data directly, since this is just importing someone elses doc and will be promoted when it is
        /// time to access it or save it and should not be interacted with in the meantime!
        /// !Be Careful! Build and import progress can be disturbed if you start accessing the soft storage prematurely due to the possible conflicts with attribute
        /// names in host importers!
        /// 
        /// As importing pfm continues entities may double check to see if their id is held in the soft store, and this will as much as possible insure their
        /// attribute storage integrety (merging may still be required later if time reveals conflicts).
        /// 
        /// (caller is responsible for dataType pundits)
        /// </summary>
        DynamicAttributeId AddImportedAttributeValue( ICadEntity objectContext, DynamicAttributeId attributeName, Type dataType, int importingActionId, IEnumerable<DynamicAttributeId> potentialConflicts );
        #endregion

        #region Collapse API
        /// <summary>
        /// Assemblies currently collapsed; HasCollapsedAssemblies is the quick check for whether
        /// any exist.
        /// </summary>
        IEnumerable<ICadAssembly> CollapsedAssemblies { get; }
        #endregion

        #region debug on insert id
        /// <summary>
        /// Check used while inserting entities to confirm an id is not already taken.
        /// </summary>
        void CheckForUniqueId(int entityId);
        #endregion

        #region High level ICadEntity access for C3MD Custom Attributes
        /// <summary>
        /// entityTypeFlags narrows the result to the entity kinds created by the given action.
        /// </summary>
        IEnumerable<ICadEntity> EntitiesByActionId( int actionId, EntityType entityTypeFlags );
        #endregion

        #region Smart import gdt association
        /// <summary>
        /// Lookups by occurrence id for each kind of child occurrence.
        /// </summary>
        ICadGdtOccurrence GetGdtOccurrenceById(int gdtOccurrenceId);
        ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int overlayTextBoxOccurrenceId);
        ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int supplementalGeometryOccurrenceId);
        ICadViewOccurrence GetViewOccurrenceById(int viewOccurrenceId);
        /// <summary>
        /// Returns the first view containing the occurrence; when several qualify, which counts as
        /// first depends on the implementation.
        /// </summary>
        INamedView GetFirstViewContainingOccurrence(ICadOccurrence occurrence);
        /// <summary>
        /// Annotation and text box names are looked up within the owning component, so one name can
        /// occur under different components.
        /// </summary>
        ICadGdtAnnotation FindGdtAnnotationByName(int componentId, string name);
        ICadOverlayTextBox FindOverlayTextBoxByName(int componentId, string name);
        /// <summary>
        /// GDT ids are scoped to their owning component, so both ids are needed.
        /// </summary>
        ICadGdtAnnotation GdtAnnotationById(int componentId, int gdtId);
        #endregion

        #region Unique Entity Speadsheet Usage
        /// <summary>
        /// super smart function will provide you a second chance to re-link missing entities per cad operation!
        /// 
        /// 2nd supreme feature: supports legal collapse style that allows you to REPEAT an occurrence id as named views, but specifies
        /// it in the final tree as a collapsed subtree of a collapsed assembly.  This methodology uses the
        /// smart keeper to insure that instead of overwriting the already set subkey we 'chain' them by creating sets
        /// for each assembly ignored.
        /// 
        /// 3rd #1 feature: supports multilingual -#1!
        /// 
        /// Consider the following caveats:
        /// * The occurrence windup could be skewed (prevent the occurrence bottleneck from unwinding correctly) for reasons we may never know
        /// * IGESs may contain 0->... sequences (ascending), whereas all VM occurrences do not -we may never know which IGESes are correct or overall why.
        /// * Most animations refer to occurrences in the 0->... range, but someone may have exported from mojotojo with only something in the deep range.
        ///   (when exported, both techniques would be present... however if an engine re-writes a 126.dc8 with a 200.dc8 tree...)
        /// </summary>
        Dictionary<ICadEntity, List<EntityUsage>> GetOccurrenceUsagesIgnoringLegalCollapseViewsUnderSpecifiedAssemblyOccurrences(IEnumerable<ICadAssemblyOccurrence> assemblyOccurrences, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap);
        #endregion

        #region Offline Custom Attributes

        /// <summary>
        /// This method supports consistent behavior for retrieving either soft or hard dynamic attribute.  The
        /// caller must supply the instance.
        /// </summary>
        object GetOfflineValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId);

        /// <summary>
        /// 
        /// Sets a dynamic attribute value into the document.
        /// 
        /// Takes ownership of the object passed as the attributeValue and performs standard
        /// attribute setting for the document.
        /// 
        /// This includes promoting any softly stored imported vaue as well as clearing any soft
        /// values in memory.
        /// 
        /// You must pass the native context of the dynamic object.  The native context is the
        /// object that implements IDynamicObject 'natively'.
        /// 
        /// This allows to implement dynamic attribute 'chaining' all the way out to the document.
        /// </summary>
        void SetOfflineAttributeValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object attributeValue);

        #endregion

        #region Properties

        /// <summary>
        /// When this structure of occurrences are built the bboxes needed to compute the full bounding box are stored
        /// off for rendering performance.  However if the bbox has not been computed to full accurracy the bbox for these occurrences
        /// will be inaccurate and consequently the bbox of the document will be inaccurate.  
        /// 
        /// Incrementally evaluating the point data to compute an exact BBox will cause renderer hitches in the 3Dview.
        /// </summary>
        BBox BoundingBox 
        {
            // Uses the bounding boxes stored when the occurrence tree was built, which may not be
            // exact.
            get; 
        }

        /// <summary>
        /// Bounding box of only geometry, no graphics; if no geometry, the graphics may be used.
        /// </summary>
        BBox BoundingBoxGeometryOnly { get; }


        /// <summary>
        /// Quick access to the animation count.
        /// </summary>
        int AnimationCount { get; }

        /// <summary>
        /// Accessor to process planning data.  
        /// </summary>
        ProcessPlanningInfo ProcessPlanning
        {
            // Process planning data attached to the document.
            set;
            // ProcessPlanning is one of the things ShallowCopy copies when its flag is set.
            get;
        }

        /// <summary>
        /// Accessor to process planning data.  
        /// </summary>
        InspectionPlanningInfo InspectionPlanning
        {
            // Inspection planning data attached to the document.
            set;
            // Kept apart from ProcessPlanning.
            get;
        }
        #endregion

        /// <summary>
        /// Create a wrapper to a view based on a view and its owner. The view occurrence
        /// wrapper provides a concrete data structure for determining if two views are related.
        /// This wrapper is not used to generate arbitrary animation sequences.
        /// </summary>
        ICadViewOccurrence CreateViewOccurrence(INamedView view, ICadComponentOccurrence parentOccurrence);

        #region Breadcrumb Support

        /// <summary>
        /// Find a path in the tree given the breadcrumb trail.  isGoodMatch returns false the correct style mode needs to 
        /// be set before the occurrence's mesh is retrieved or part breadcrumbs are resolved.  Different resolution techniques
        /// must be used for discrete iges an long pinched parts.
        /// </summary>
        ICadComponentOccurrence FindOccurrenceByPath(IEnumerable<InstanceFingerprint> occurrencePath, out bool isGoodMatch);
        #endregion
        /// <summary>
        /// Picks a default view for GetDefaultView when none has been set.
        /// </summary>
        void AutoAssignDefaultView();

        /// <summary>
        /// This method is used to find a child occurrence given its id key.  Most occurrence queries assume that the occurrence is
        /// a part occurrence.
        /// </summary>
        ICadChildOccurrence ChildOccurrenceById(int childOccurrenceId);

        /// <summary>
        /// Fetch a collection of IDynamicObjects for a specified DynamicObjectTypeId.  This method is available
        /// for export process to access ICadGdtOccurrences, and SupplementalGeometryOccurrences respectively.
        /// 
        /// The rule for this and all other methods that deal with this DynamicObjectTypeId are as follows:
        /// 
        /// 1) If the part, assembly is collapsed then the occurrence is visible.  All occurrences in the subtree of
        /// either the part or the assembly are visible.
        /// 
        /// 2) If a top-level occurrence and the part is deleted or the assembly is visible.
        /// 
        /// Fetch both where the temp data is already loaded as well as on demand.
        /// </summary>
        IEnumerable<IDynamicObject> GetDynamicObjectCollectionForExport(DynamicObjectTypeId dynamicObjectTypeId);

        /// <summary>
        /// This method is the same as the export method but it uses a different accessor that preserves
        /// the collapsed state of assemblies.  GDTs and the other dynamic structures are visibility
        /// filtered.
        /// </summary>
        IEnumerable<IDynamicObject> GetDynamicObjectCollectionForEditingSession(DynamicObjectTypeId dynamicObjectTypeId);

        /// <summary>
        /// Enum of all actionId -> formatId.  If there is an entry then the last mutation was imported from the
        /// associated InputFormat.  If there is not an entry, then the last mutation is (probably) user input.
        /// </summary>
        void AssociateActionIdWithFormatId( int actionId, FormatId formatId );

        /// <summary>
        /// Quick test for whether CollapsedAssemblies is non-empty.
        /// </summary>
        bool HasCollapsedAssemblies { get; }

        /// <summary>
        /// This provide a hook between a body/part/occurrence importer and an export process.  The occurrence
        /// importer gathers the occurrence control and prepares the part sigature so that it will be robust with
        /// the occurrence controls.
        /// </summary>
        void PreserveAttributeValues();

        /// <summary>
        /// Query infos held by the document; ReplaceQueryInfo replaces them all at once.
        /// </summary>
        IEnumerable<QueryInfo> Queries { get;  }


        /// <summary>
        /// Method is used by importers to speedily determine if the document has any part bodies.
        /// </summary>
        /// <remarks>
        /// This is an essential performance optimization, causing little change in loading timing (177 sec to 182 sec for element validation).
        /// Presently in the model are no part Occurrences in any assembly occurrence that have Bodies. So the collection described
        /// does not exist. This method relies on today's mutual exclusivity. The importers parse:
        /// - Parts with Part Records only, 
        /// - Parts with both Pdgs and no 'body' keyword
        /// - Parts with both Pdgs and a 'body' keyword
        /// </remarks>
        bool HasPartBodies { get; }

        /// <summary>
        /// Return an array of all the occurrences in this document.  These will will be unrolled conceptually so that there
        /// will be no collapsed nodes in the list.
        /// </summary>
        /// <remarks>
        /// DO NOT USE! A broken API, till dectation created by FAA-derived 'unrolled' versus the new world going in!
        /// </remarks>
        ICadOccurrence[] AllOccurrencesExceptRoot { get;}

        /// <summary>
        /// Enumerate all the gdt and view occurrences in this document.
        /// </summary>
        IEnumerable<ICadChildOccurrence> AllNonComponentOccurrences { get; }


        /// <summary>
        /// Diagnostic information is collected and stored in the document as part of normal operator execution.
        /// </summary>
        void SetQueryRefreshWarning(int queryId, string message);

        /// <summary>
        /// Each operator object is tested a single time while the diagnostic information that accumulaes is reported to the TitleBarErrorInfoList
        /// facility.  The diagnostics need to be reset after each test.
        /// </summary>
        void ResetAllQueryRefreshWarnings();

        /// <summary>
        /// Report any diagnostics from the already run operator test.
        /// </summary>
        string GetQueryWarning(int queryId);

        #region Variants
        /// <summary>
        /// Ids of occurrences hidden inside collapsed assemblies, which cannot be reached
        /// individually.
        /// </summary>
        HashSet<int> GetOccurrencesThatAreUnavailableDueToCollapse();
        /// <summary>
        /// GDT annotations, overlay text boxes and supplemental geometry are registered and removed
        /// in matching pairs.
        /// </summary>
        void AddGdt(ICadGdtAnnotation gdt);
        void RemoveGdt(ICadGdtAnnotation gdt);
        void AddOverlayTextBox(ICadOverlayTextBox overlayTextBox);
        void RemoveOverlayTextBox(ICadOverlayTextBox overlayTextBox);
        void AddSupplementalGeometry(ICadSupplementalGeometry sup);
        void RemoveSupplementalGeometry(ICadSupplementalGeometry sup);
        /// <summary>
        /// Fingerprint lookup restricted to supplemental geometry.
        /// </summary>
        ICadEntity FindSupplementalGeometryByFingerprint(ICoreFingerprint fingerprint);
        #endregion

        #region Find Child Occurrences
        /// <summary>
        /// GDT, view and supplemental geometry occurrences hanging off the entity with this id.
        /// </summary>
        IEnumerable<ICadChildOccurrence> GetChildOccurrencesForEntity(int entityId);
        #endregion

        #region Find By CoreEntityId
        /// <summary>
        /// Both lookups return anything that carries a fingerprint, not only ICadEntity.
        /// </summary>
        IFingerprintable FindFingerprintableByCoreEntityId(CoreEntityId coreId);
        IFingerprintable FindFingerprintableByFingerprint(ICoreFingerprint fingerprint);
        #endregion

        /// <summary>
        /// Returns a view that shows the annotation occurrence, for framing it on screen.
        /// </summary>
        INamedView GetAViewForGdtOccurrence(ICadGdtOccurrence gdtOccurrence);

        /// <summary>
        /// Balloon settings are looked up by GDT occurrence id.
        /// </summary>
        IBalloon GetBalloonSettingsForBalloonGdtOccurrenceId(int gdtOccurrenceId);

        /// <summary>
        /// Text height is recorded per import action, so annotations from different imports can
        /// have different heights.
        /// </summary>
        void AddGdtTextHeightInMeters(int actionId, float textHeightInMeters);
        /// <summary>
        /// Resolves the height through the action that created the annotation.
        /// </summary>
        float GdtTextHeightInMeters(ICadGdtAnnotation gdt);

        /// <summary>
        /// Text height used at the root, for annotations that have no import-specific value.
        /// </summary>
        float RootTextHeightInMeters();

        /// <summary>
        /// True when the given import action recorded a text height.
        /// </summary>
        bool HasGdtTextHeightInMetersForImport(int importActionId);

        /// <summary>
        /// When a document is assigned to an engine fresh it likely to have removed any custom body reorientation from a saved part.
        /// This method repoints each occurrence back to their part definiting the occurrence.
        /// </summary>
        void ApplyOccurrenceOverrideColorMap(Dictionary<CadDocBreadCrumbPath, Color4f> breadCrumbToOverrideColorMap);

        /// <summary>
        /// This method consturcts a map that's easy to make persitent so that GetOccurrenceOverrideColorMap then calls
        /// ApplyOccurrenceOverrideColorMap will have the same override color throughout the entire document.
        /// </summary>
        Dictionary<CadDocBreadCrumbPath, Color4f> GetOccurrenceOverrideColorMap();
        /// <summary>
        /// Returns the single top-level dynamic object for the given type id.
        /// </summary>
        IDynamicObject GetTopLevelObject(DynamicObjectTypeId objectTypeId);

       
        /// <summary>
        /// Number of documents, which can count more than one after a copy.
        /// </summary>
        int DocumentCount { get; }
        /// <summary>
        /// Quick test for any content, cheaper than checking every count.
        /// </summary>
        bool HasAnyData { get; }
        /// <summary>
        /// Entity that serves as the document's workspace.
        /// </summary>
        ICadEntity Workspace { get; }

        /// <summary>
        /// Has the document been copied to another document?
        /// </summary>
        bool HasBeenCopied { get; }

        /// <summary>
        /// Used by ICadKernel.CollapseToPart() for a procedural mechanism fo adding bodies to a single pat from multiple
        /// collapsed bodies, rather than rebuilding the occurrence tree from scratch and 'popping-out' bodies into parts independently.
        /// This method adds the body to the root occurrence and sets the variables for lineage and action.
        /// </summary>
        void AddBody(ICadBody newBody);

        /// <summary>
        /// For query engine to use, replaces the document's query engine with the query info data provided.
        /// </summary>
        /// <remarks>
        /// Supports the 'Clone' methodology of copy CTRL-C/CTRL-V procedures (ERE)
        /// </remarks>
        void ReplaceQueryInfo(IEnumerable<QueryInfo> queryInfoReplacement);

        /// <summary>
        /// Store the attirbutes to support consuming open sandbox in collapse edit mode for Export!
        /// </summary>
        /// <remarks>
        /// Tied to a Setting for ReconstructAndPreserveAttributes. Importers decide when to call this
        /// </remarks>
        void PreserveOccurrenceAttributesIfNeeded();
    }

}
