using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// The external API for arguments passed to the "Restructure" actions.
    /// </summary>
    public interface IRestructureProductCmdArgs : IFingerprintBasedArgs, IActionIdAuthority, IFingerprintable
    {
        /// <summary>
        /// The type of restructure action to perform
        /// </summary>
        ERestructureAction RestuctureAction { get; set; }

        /// <summary>
        /// Retrieves Move Instance to Assembly Command Args
        /// </summary>
        /// <param name="sourceAssembly">Source for the specified Instance</param>
        /// <param name="instance">Instance to be moved</param>
        /// <param name="destinationAssembly">Assembly where instance is to be moved</param>
        /// <returns>Move Instance to Assembly command args</returns>
        ICommandOutputArgs QueryMoveInstanceToAssembly(out ICadAssembly sourceAssembly, out ICadInstance instance, out ICadAssembly destinationAssembly);
        /// <summary>
        /// Retrieves CreateInstance Command Args
        /// </summary>
        /// <param name="component">Component of new Instance</param>
        /// <param name="destinationAssembly">Parent Assembly of new Instance</param>
        /// <param name="newInstance">Created Instance</param>
        /// <returns>Create Instance command args</returns>
        ICommandOutputArgs QueryCreateInstance(out ICadDagComponent component, out ICadAssembly destinationAssembly, out ICadInstance newInstance);
        /// <summary>
        /// Retrieves Copy Instance to Assembly Command Args
        /// </summary>
        /// <param name="sourceInstance">Instance to be copied</param>
        /// <param name="destinationAssembly">Assembly where copied instance is to be moved</param>
        /// <param name="destinationInstance">New Instance branch in destination assembly</param>
        /// <returns>Copy Instance to Assembly command args</returns>
        ICommandOutputArgs QueryCopyInstanceToAssembly(out ICadInstance sourceInstance, out ICadAssembly destinationAssembly, out ICadInstance destinationInstance);
        /// <summary>
        /// Retrieves Change Instance Reference Command Args
        /// </summary>
        /// <param name="instance">Instance whose reference is to be changed</param>
        /// <param name="oldComponent">Original reference component</param>
        /// <param name="newComponent">New reference component</param>
        /// <returns>Change Instance Reference command args</returns>
        ICommandOutputArgs QueryChangeInstanceReference(out ICadInstance instance, out ICadDagComponent oldComponent, out ICadDagComponent newComponent);
        /// <summary>
        /// Retrieves Collapse Assembly Command Args
        /// </summary>
        /// <param name="assembly">Assembly to collapse</param>
        /// <returns>Collapse Assembly command args</returns>
        ICommandOutputArgs QueryCollapseAssembly(out ICadAssembly assembly);
        /// <summary>
        /// Retrieves Create Assembly Command Args
        /// </summary>
        /// <param name="newAssembly">new Assembly</param>
        /// <returns>Create Assembly command args</returns>
        ICommandOutputArgs QueryCreateAssembly(out ICadAssembly newAssembly);
        /// <summary>
        /// Retrieves Copy Part Command Args
        /// </summary>
        /// <param name="originalPart">Part to be copied</param>
        /// <param name="newDuplicatePart">Hard copy of original</param>
        /// <returns>Copy Part command args</returns>
        ICommandOutputArgs QueryCopyPart(out ICadPart originalPart, out ICadPart newDuplicatePart);
        /// <summary>
        /// Retrieves Copy Assembly Command Args
        /// </summary>
        /// <param name="originalAssembly">Assembly to be copied</param>
        /// <param name="newDuplicateAssembly">Hard copy of original</param>
        /// <returns>Copy Assembly command args</returns>
        ICommandOutputArgs QueryCopyAssembly(out ICadAssembly originalAssembly, out ICadAssembly newDuplicateAssembly);

        /// <summary>
        /// Returns the list of entities consumed along with specific in information
        /// </summary>
        /// <returns>List of Inputs</returns>
        List<ICoreFingerprint> Inputs { get; }

        /// <summary>
        /// Returns the list of entities produced along with specific output information
        /// </summary>
        /// <returns>List of Outputs</returns>
        List<ICoreFingerprint> Outputs { get; }

        /// <summary>
        /// Fingerprints are grouped by restructure action; only the group matching RestuctureAction
        /// is meaningful for one args object.
        /// </summary>
        IDagEntityFingerprint MoveInstanceToAssembly_InstanceFP { get; set; }
        IDagEntityFingerprint MoveInstanceToAssembly_DestinationAssemblyFP { get; set; }
        IDagEntityFingerprint MoveInstanceToAssembly_SourceAssemblyFP { get; set; }
        /// <summary>
        /// Transform of the moved instance in its destination assembly.
        /// </summary>
        Matrix4x4 MoveInstanceToAssembly_InstanceTransform { get; set; }
        /// <summary>
        /// Fingerprint of the assembly produced by the create-assembly action.
        /// </summary>
        IDagEntityFingerprint CreateAssembly_NewAssemblyFP { get; set; }
        /// <summary>
        /// Copy-part source and the duplicate part it produces.
        /// </summary>
        IDagEntityFingerprint CopyPart_SourcePartFP { get; set; }
        IDagEntityFingerprint CopyPart_DestinationPartFP { get; set; }
        /// <summary>
        /// Copy-assembly source and the duplicate assembly it produces.
        /// </summary>
        IDagEntityFingerprint CopyAssembly_SourceAssemblyFP { get; set; }
        IDagEntityFingerprint CopyAssembly_DestinationAssemblyFP { get; set; }
        /// <summary>
        /// Fingerprints of the instances copied along with the assembly, one per copied instance.
        /// </summary>
        List<IDagEntityFingerprint> CopyAssembly_CopiedInstanceFPs { get; set; }
        /// <summary>
        /// The source instance is kept; the destination instance is the new copy.
        /// </summary>
        IDagEntityFingerprint CopyInstanceToAssembly_SourceInstanceFP { get; set; }
        IDagEntityFingerprint CopyInstanceToAssembly_DestinationInstanceFP { get; set; }
        IDagEntityFingerprint CopyInstanceToAssembly_DestinationAssemblyFP { get; set; }
        /// <summary>
        /// Transform of the copied instance in its destination assembly.
        /// </summary>
        Matrix4x4 CopyInstanceToAssembly_InstanceTransform { get; set; }
        /// <summary>
        /// Create-instance places the source component under the destination assembly as a new
        /// instance.
        /// </summary>
        IDagEntityFingerprint CreateInstance_DestinationAssemblyFP { get; set; }
        IDagEntityFingerprint CreateInstance_SourceComponentFP { get; set; }
        IDagEntityFingerprint CreateInstance_DestinationInstanceFP { get; set; }
        /// <summary>
        /// Original and new component are both kept so the reference change can be reverted.
        /// </summary>
        IDagEntityFingerprint ChangeInstanceReference_ChangedInstanceFP { get; set; }
        IDagEntityFingerprint ChangeInstanceReference_OriginalComponentFP { get; set; }
        IDagEntityFingerprint ChangeInstanceReference_NewComponentFP { get; set; }
        /// <summary>
        /// Fingerprint of the assembly flattened by the collapse action.
        /// </summary>
        IDagEntityFingerprint CollapseAssembly_AssemblyFP { get; set; }

        /// <summary>
        /// <para>Returns bool value represents whether CONVERT is on or not.</para>
        /// <para>
        /// If "Convert" is on, for example, a new Part or Assembly created as the result of 
        /// Copying Part or Assembly is treated as a new Part or Assembly created from 
        /// CreateXXXX (CreatePart, CreateAssembly), which means the produced entities(new duplicate part or new copies of Assembly)
        /// should NOT be added to any restructure actions consuming the original models.
        /// </para>
        /// <para>
        /// Please see the implementation of CopyPart and CopyAssembly first to understand 
        /// how this is possible.
        /// </para>
        /// </summary>
        bool AllowCopyToNewEntity { get; }

        /// <summary>
        /// True for actions that produce a new part or assembly rather than changing existing ones.
        /// </summary>
        bool IsCreateEntityAction { get; }
        /// <summary>
        /// True for actions that produce a new instance.
        /// </summary>
        bool IsCreateInstanceAction { get; }

        /// <summary>
        /// Checks whether the given fingerprint is found in Inputs
        /// </summary>
        /// <param name="fingerprint"></param>
        /// <returns></returns>
        bool ContainsInput(ICoreFingerprint fingerprint);

        /// <summary>
        /// Converting to collapse assembly args
        /// </summary>
        void ConvertToCollapseAssemblyArgs();
    }
}
