using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Defines the interface for doing something with an assembly.
    /// </summary>
    public interface ICadAssembly : ICadDagComponent, IFingerprintable
    {
        /// <summary>
        /// Current instances; OriginalInstances keeps the set saved by SaveOriginalInstances.
        /// </summary>
        IEnumerable<ICadInstance> Instances { get; }
        /// <summary>
        /// Marks the assembly to be flattened when exported; subscribers are told when it changes.
        /// </summary>
        bool CollapseOnExport { get; set; }

        void AddInstance(ICadInstance inInstance);
        /// <summary>
        /// ShallowCopy takes no copy options; DeepCopy flags choose which ids are kept and whether
        /// everything is copied.
        /// </summary>
        ICadAssembly ShallowCopy(ICadDocument inOwnerDocument);
        ICadAssembly DeepCopy(ICadDocument inOwnerDocument, bool keepOriginalId, bool keepOriginalSupplementalGeometryIds, bool copyAll);


        /// <summary>
        /// Saves the current instances as the original set, so later restructures can be compared
        /// or reverted.
        /// </summary>
        void SaveOriginalInstances();

        /// <summary>
        /// Original set, independent of later edits to Instances.
        /// </summary>
        IEnumerable<ICadInstance> OriginalInstances { get; }

        /// <summary>
        /// Occurrences of this assembly within the product tree.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> AssemblyOccurrences { get; }

        /// <summary>
        /// Returns the number of instances
        /// </summary>
        int InstanceCount { get; }

        /// <summary>
        /// Returns the number of original instances
        /// </summary>
        int OriginalInstanceCount { get; }

        /// <summary>
        /// Gets whether or not this assembly contains anything that can
        /// actually be seen. If it contains all empty participants, then
        /// it will not contain anything that can be seen. 
        /// </summary>
        bool ContainsAnythingThatCanBeSeen { get; }

        /// <summary>
        /// Clears the collection of instances in this assembly.
        /// </summary>
        void ClearInstances();

        /// <summary>
        /// Deletes an instance from the given assembly.
        /// </summary>
        /// <param name="instance">The instance.</param>
        void RemoveInstance(ICadInstance instance);

        /// <summary>
        /// Overwrites the assemblies original instances with its current instances
        /// </summary>
        void OverwriteOriginalInstancesWithCurrentInstances();

        /// <summary>
        /// Adds an instance to the original instances list
        /// </summary>
        void AddOriginalInstance(ICadInstance instance);

        /// <summary>
        /// Checks if this assembly contains the instance.
        /// </summary>
        /// <param name="instance">The instance to check.</param>
        /// <returns>True if this instance is contained in this assembly.</returns>
        bool ContainsInstance(ICadInstance instance);

        /// <summary>
        /// Recursive search: currentIndex is the trail position being matched at this level.
        /// </summary>
        ICadDagComponent FindComponentBySourceCadIdTrail(SourceCadIdTrail trail, int currentIndex, int searchActionId);

        /// <summary>
        /// Source CAD ids are only meaningful within the action that created them, so both are
        /// needed.
        /// </summary>
        ICadInstance FindInstanceBySourceCadId(int actionId, uint sourceCadId);

        /// <summary>
        /// Returns true if there are no instances.
        /// </summary>
        bool IsEmpty();

        /// <summary>
        /// Reports whether contained meshes are user defined, system defined, mixed or unknown.
        /// </summary>
        EAssemblyMeshType GetAssemblyMeshType();

        /// <summary>
        /// Subscribe to a on CollapseOnExport change
        /// </summary>
        void SubscribeToCollapseOnExportChange(Action subscriber);

        /// <summary>
        /// Unsubscribe from a on CollapseOnExport change
        /// </summary>
        void UnsubscribeFromCollapseOnExportChange(Action subscriber);
    }
}
