using System;
using System.Collections.Generic;
using System.ComponentModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The interface for model restructuring actions.
    /// </summary>
    public interface IRestructureProductCmd : ICadFingerprintBasedCmd, INotifyPropertyChanged
    {
        /// <summary>
        /// Legality checks let callers test a restructure before creating args for it.
        /// </summary>
        bool IsLegalMoveInstanceToAssembly(ICadInstance instance, ICadAssembly destinationAssembly);
        bool IsLegalChangeInstanceReference(ICadInstance instance, ICadDagComponent component);
        /// <summary>
        /// Batch overload; checks one reference change applied to several instances at once.
        /// </summary>
        bool IsLegalChangeInstanceReference(IEnumerable<ICadInstance> instances, ICadDagComponent component);

        //NOTE: CreateXXXArgs() are used for "Undo" stack. Please see the implementation class for the descriptive comments.
        IRestructureProductCmdArgs CreateMoveInstanceToAssemblyArgs(ICadComponentOccurrence sourceOccurrence, ICadComponentOccurrence destinationAssemblyOccurrence);
        /// <summary>
        /// Overload that takes model entities and an explicit transform instead of occurrences.
        /// </summary>
        IRestructureProductCmdArgs CreateMoveInstanceToAssemblyArgs(ICadInstance instance, ICadAssembly destinationAssembly, Matrix4x4 transform);
        IRestructureProductCmdArgs CreateCreateInstanceArgs(ICadDagComponent component, ICadAssembly destinationAssembly);
        IRestructureProductCmdArgs CreateCopyInstanceToAssemblyArgs(ICadComponentOccurrence instanceOccurrence, ICadComponentOccurrence destinationAssemblyOccurrence);
        /// <summary>
        /// As the move overload, but the source instance is kept and a copy is placed.
        /// </summary>
        IRestructureProductCmdArgs CreateCopyInstanceToAssemblyArgs(ICadInstance instance, ICadAssembly destinationAssembly, Matrix4x4 transform);
        IRestructureProductCmdArgs CreateChangeInstanceReferenceArgs(ICadInstance instance, ICadDagComponent component);
        IRestructureProductCmdArgs CreateCollapseAssemblyArgs(ICadAssembly assembly);
        /// <summary>
        /// Takes no arguments; the new assembly appears in the outputs of the args.
        /// </summary>
        IRestructureProductCmdArgs CreateCreateAssemblyArgs();
        IRestructureProductCmdArgs CreateCopyPartArgs(ICadPart part);
        IRestructureProductCmdArgs CreateCopyAssemblyArgs(ICadAssembly assembly);

        /// <summary>
        /// For undo functions
        /// </summary>
        /// <param name="revertAction">Action to make identical to product in collapsed form</param>
        /// <returns>Command to undo actions</returns>
        ICommandOutputArgs RevertAction(IRestructureProductCmdArgs revertAction);

        /// <summary>
        /// Creates a CommandOutputsArgs with obtained output value which represents the 
        /// new Assembly after the restructure has opperated on it.
        /// </summary>
        /// <param name="restructureAction">Action to implement</param>
        /// <param name="occurrenceIdToSubTreeMap">The mapping from occurrence Ids to the occurrences in the product which the fingerprints representations.</param>
        /// <returns>Assembly Command output args</returns>
        ICommandOutputArgs ApplyAction(IRestructureProductCmdArgs restructureAction, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubTreeMap);
        /// <summary>
        /// Earlier actions this action relies on, so undo and removal keep the action order valid.
        /// </summary>
        List<IRestructureProductCmdArgs> GetUpstreamDependencies(IRestructureProductCmdArgs restructureAction);
        /// <summary>
        /// Later actions that rely on this action's outputs.
        /// </summary>
        List<IRestructureProductCmdArgs> GetDownstreamDependencies(IRestructureProductCmdArgs restructureAction);
    }
}
