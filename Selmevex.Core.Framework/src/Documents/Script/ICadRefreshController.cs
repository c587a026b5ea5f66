using System.Collections.Generic;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents.Script
{

    /// <summary>
    /// Resolves the current script document on demand instead of holding a reference to it.
    /// </summary>
    public delegate ICadScriptDocument CadScriptRetriever();

    /// <summary>
    /// Central class which controls external access to the recipe's commands, supporting things like (re)execution, 
    /// variable binding, and command queues.
    /// Encapsulates all Recipe manipulation and execution logic as appropriate.
    /// </summary>
    public interface ICadRefreshController
    {
        #region (re)execution and manipulation
        /// <summary>
        /// Assume that an probable refresh will be done.
        /// This is due to the recipe commands.
        /// </summary>
        IScriptOutputArgs ModifyAndRegenerate(IFingerprintBasedArgs cmdArgAction, List<ICadEntity> selectedEntities, EStickerType stickerMode, ECadCommandType downstreamMarker, ICadScriptDocument scriptDocument);

        /// <summary>
        /// Assume that an probable refresh will be done.
        /// This is due to the recipe commands.
        /// </summary>
        IScriptOutputArgs ModifyAndRegenerateWithoutCheckingForMatchingCommandArg(IFingerprintBasedArgs cmdArgAction, List<ICadEntity> selectedEntities, EStickerType stickerMode, ECadCommandType downstreamMarker, ICadScriptDocument scriptDocument);

        /// <summary>
        /// Clears any action on the entity.
        /// </summary>
        void ClearActionOnEntity(string commandName, ICadDagBase entity, ICadScriptDocument scriptDocument);

        /// <summary>
        /// Clears actions on the entity (but doesn't bother checking the dag)
        /// </summary>
        void ClearActionOnEntity(string commandName, ICadEntity entity, ICadScriptDocument recipe, ProgressTracker progressTracker);

        /// <summary>
        /// Begins a "fast clear" which will skip executing recipe commands which match the FastClearCommandName/Parameter Names/Parameter Values
        /// </summary>
        void BeginFastClearAction(ICadScriptDocument recipe);

        /// <summary>
        /// This will queue up a command to fast clear the recipe commands which match the FastClearCommandName/Parameter Names/Parameter Values
        /// </summary>
        void FastClearAction(ICadScriptDocument recipe, ICadCommandArgs arg);

        /// <summary>
        /// This performs the actual fast-clear action.
        /// </summary>
        void EndFastClearAction(ICadScriptDocument recipe, ProgressTracker progressTracker);

        /// <summary>
        /// Performs a copy paste operation of the source part file.
        /// </summary>
        IScriptOutputArgs CopyPart(ICadPart partToCopy, ICadScriptDocument scriptDocument, out ICadPart newlyCreatedPart);

        /// <summary>
        /// Performs a copy paste operation of the source assembly file.
        /// </summary>
        IScriptOutputArgs CopyAssembly(ICadAssembly assemblyToCopy, ICadScriptDocument scriptDocument, out ICadAssembly newlyCreatedAssembly);

        /// <summary>
        /// Returns true if any orphaned components were found and removed.
        /// </summary>
        bool RemoveOrphanedUserCreatedComponents(ICadScriptDocument scriptDocument);

        /// <summary>
        /// Clears entity actions from the recipe which match the supplied "actionFilter" flags.
        /// </summary>
        void ClearMatchingRestructureActionsOnEntity(ICadDagBase entity, ERestructureAction actionFilter, ICadProduct cadProduct, ICadScriptDocument scriptDocument);

        /// <summary>
        /// Performs a two-part update that adjusts the hiershow information and runs the recipe. Any hiershow removals are expected to
        /// be hiding currently visible geometry because we don't want to trigger an extra regeneration due to
        /// removing hiershow information. Any hiershow additions and their references (unhide etc) happen during this phase
        /// so that we always stay in view-definition.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Performs a two-part update that adjusts the hiershow information and runs the recipe. The second phase is where we can
        /// add/remove hidden geometry.
        /// </summary>
        IScriptOutputArgs EndUpdate(ICadScriptDocument scriptDocument, ProgressTracker progressTracker);
        #endregion (re)execution and manipulation
    }
}
