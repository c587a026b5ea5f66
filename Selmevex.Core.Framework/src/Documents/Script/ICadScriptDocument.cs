using System;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script
{
	/// <summary>
	/// The public interface of a CoreScriptDocument.
	/// </summary>
	public interface ICadScriptDocument : IScriptDocument
	{
		/// <summary>
		/// Raised when the document is modified.
		/// </summary>
		event EventHandler<EventArgs> DocumentModified;

		/// <summary>
		/// Gets the entities with actions.
		/// </summary>
		/// <param name="product">The product.</param>
		/// <returns></returns>
		IList<KeyValuePair<ICadEntity, ECadCommandType>> GetAllEntitiesWithActions(
			ICadProduct product);

		/// <summary>
		/// Returns all cad entities affected by the specified command across all scripts.
		/// </summary>
		/// <param name="cadCommandType">The command type.</param>
		/// <param name="product">The product</param>
		/// <returns>A Dictionary of CadEntities and the args that affect that CAD Entity. </returns>
		IDictionary<ICadEntity, ICadCommandArgs> GetAllEntitiesWithActions(ECadCommandType cadCommandType, ICadProduct product);

		/// <summary>
		/// Inserts the command at the beginning of the command list.
		/// </summary>
		/// <param name="command"></param>
		void InsertAtBeginning(ICommand command);

		/// <summary>
		/// Replaces the command list with the error free list.
		/// </summary>
		ECommandsDiscarded DiscardErrorClassificationFromScript(IScriptOutputArgs errors, ECommandErrorClassification classification);
		/// <summary>
		/// Discards the first error de scripting in the command list, then updates command list with new CommandArgs and CommandOptions.
		/// This method is called when unable to auto-repair a discriptor, but able to auto repair the entity.
		/// </summary>
		/// <param name="replayStatus"></param>
		/// <param name="cadDocument"></param>
		void RepairWarningsInScript(IScriptOutputArgs replayStatus, ICadDocument cadDocument);

		/// <summary>
		/// This function is used by the EntityIdInspectorLinkUi class to find the commands based on the
		/// selected commandType and ICadEntity
		/// </summary>
		/// <param name="commandType">ECadCommandType</param>
		/// <param name="entity">Returns list of commandargs for the cadentity</param>
		/// <param name="product">ICadProduct</param>
		/// <returns></returns>
		IList<IFingerprintBasedArgs> GetCommandArgsForCommandTypeAndEntity(ECadCommandType commandType, ICadEntity entity, ICadProduct product);

		/// <summary>
		/// Returns the fingerprint-based args of every command type that touch the entity, where
		/// the sibling overload above narrows them to a single command type.
		/// </summary>
		IList<IFingerprintBasedArgs> GetCommandArgsForEntity(ICadEntity entity, ICadProduct product);

		/// <summary>
		/// True when the entity already carries a restructure arg with the given action in this
		/// product's script.
		/// </summary>
		bool EntityHasRestructureArg(ICadEntity entity, ERestructureAction restructureAction, ICadProduct product);

		/// <summary>
		/// This function is called by the BomInspectionLinkUi and PartInspectionLinkUi to remove the command arg (attributes, show/hide, animations, colors)
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		ICommandArgs RemoveCommandArg(ICommandArgs arg);

		/// <summary>
		/// This function is used by the EntityIdInspectorLinkUi to find the next/previous ECadCommandType in order.
		/// </summary>
		/// <param name="commandType">ECadCommandType</param>
		ECadCommandType GetNextCommandInOrder(ECadCommandType commandType);

		/// <summary>
		/// add a command arg to the correct cad command. Checking for matching duplicate command
		/// </summary>
		/// <param name="cmdArgument">The command arg to add.</param>
		void AddCommandArg(ICommandArgs cmdArgument);

		/// <summary>
		/// Adds the arg without the duplicate-matching check that AddCommandArg makes, so calling
		/// it twice with equal args leaves both in the script.
		/// </summary>
		void AddCommandArgWithoutCheckingForMatchingCommandArg(ICommandArgs cmdArgument);


		/// <summary>
		/// Defines a universal way for knowing how to create new CadCommands that have not been added to the Script.
		/// </summary>
		/// <param name="commandType"></param>
		/// <returns></returns>
		ICadCommand NewCommand(ECadCommandType commandType);

		/// <summary>
		/// This is used by EntityIdInspectorLinkUi to find the cadCommand for the selected commandtype and selected cad entity
		/// And in QueryDefinitionUi to find cadCommand for commandType
		/// </summary>
		/// <param name="expectCommandPresent"></param>
		/// <param name="commandType"></param>
		/// <param name="selectedEntities"></param>
		/// <returns></returns>
		ICadCommand BuildCoverageCommandSnippet(bool expectCommandPresent, ECadCommandType commandType, IEnumerable<ICadEntity> selectedEntities);
		/// <summary>
		/// Builds a script that holds only the commands from the upstream type through the
		/// downstream type, limited to the selected entities.
		/// </summary>
		ICadScriptDocument PrepareReplayScript(ECadCommandType upstreamCommandType, ECadCommandType downstreamCommandType, IEnumerable<ICadEntity> selectedEntities);

		/// <summary>
		/// Regenerates from the upstream command type through the downstream one and returns the
		/// replay status, with the errors and warnings that the repair and discard methods above
		/// accept.
		/// </summary>
		IScriptOutputArgs RegenerateScript(ECadCommandType upstreamCommandType, ECadCommandType downstreamCommandType, ProgressTracker progressTracker);
		/// <summary>
		/// Regenerates the CAD data (but not the visualization) and executes only up to the specified command type.  This will take the minimum amount of time necessary.
		/// </summary>
		/// <param name="upstreamCmdType">Command to start from</param>
		/// <param name="downstreamCommandType">Command to stop after (inclusive)</param>
		/// <param name="progressTracker">The progress tracker</param>
		void RegenerateScriptWithoutFullRefreshErrorCheck(ECadCommandType upstreamCmdType, ECadCommandType downstreamCommandType,
		                                                         ProgressTracker progressTracker);

		/// <summary>
		/// Gets the IDeleteCmdArgs that apply to this part
		/// </summary>
		/// <param name="entity">the part</param>
		/// <param name="cadProduct">the product</param>
		/// <returns>the arg, or null if there are no deletions for this part</returns>
		IDeleteCmdArgs GetDeleteCommandArgsForEntity(ICadEntity entity, ICadProduct cadProduct);

		/// <summary>
		/// Finds the ICadCommandArgs for a certain ICadComponent.
		/// </summary>
		/// <param name="commandName">Name of the command for error logging.</param>
		/// <param name="component">The ICadComponent for which to look.</param>
		/// <param name="cadProduct">The cad product.</param>
		/// <returns>The ICadCommandArgs for the ICadComponent.  Null is returned if one is not found.</returns>
		T GetCommandArgsForComponent<T>(string commandName, ICadDagComponent component, ICadProduct cadProduct) where T : ICadCommandArgs;

		/// <summary>
		/// Gets the ITessellateCmdArgs that apply to this part
		/// </summary>
		/// <param name="cadProduct">the product</param>
		/// <param name="component">the part</param>
		/// <returns>the ITessellateCmdArgs instance, or null if none exists for this part</returns>
		ITessellateCmdArgs GetTessellationCommandArgs(ICadProduct cadProduct, ICadDagComponent component);

		/// <summary>
		/// This is used by EntityIdInspectorLinkUi to get Imports File Name and Fingerprint for the selected cadinstance.(script based cadentity)
		/// </summary>
		/// <param name="cadProduct"></param>
		/// <param name="entity"></param>
		/// <param name="mode"></param>
		void GetDeleteValuesFromCommandArgs(ICadProduct cadProduct, ICadEntity entity, out EPartDeletionMode mode);

		/// <summary>
		/// just copy the geometric indexes to the fingerprints.  It also copies it to the cadInstance in PostReplay.
		/// </summary>
		/// <param name="cadProduct"></param>
		void FixFingerprintEntityIds(ICadProduct cadProduct);

		/// <summary>
		/// Fills in information needed for recipes derived from 11.2 signatures released in 12.5.
		/// </summary>
		void AddMissingFingerprintInformation(ICadProduct cadProduct);

		/// <summary>
		/// This is used by SetAttributesTextPostProcessor and DataConnectorUi
		/// to get AddAttribute CommandArgs with a specified Id
		/// </summary>
		/// <param name="dataConnectorId"></param>
		/// <param name="actionId"></param>
		IAddAttributesCmdArgs GetAttributeDataConnector(AttributeDataConnectorId dataConnectorId, int actionId);

		/// <summary>
		/// Unlike GetAttributeDataConnector, this matches only on the connector id, and when
		/// several actions share that id the first one found wins.
		/// </summary>
		IAddAttributesCmdArgs GetFirstAttributeDataConnectorWithId(AttributeDataConnectorId dataConnectorId);

		/// <summary>
		/// Named views held by this script, in the order that ReorderViews keeps.
		/// </summary>
		IList<INamedView> Views { get; }

		/// <summary>
		/// Animation sequences held by this script; a frame's view id belongs to only one sequence.
		/// </summary>
		IList<IAnimationSequence> Animations { get; }

		/// <summary>
		/// Looks a view up by its display name; lookup by ViewId below is the one that stays valid
		/// across a rename.
		/// </summary>
		INamedView GetViewByName(string viewName);
		INamedView GetViewById(ViewId viewId);
		/// <summary>
		/// Adding or removing a view takes the product and a progress tracker because the script is
		/// changed and its CAD data is updated with it.
		/// </summary>
		void AddView(INamedView view, ICadProduct product, ProgressTracker progressTracker);
		bool RemoveView(ViewId viewId, ICadProduct product, ProgressTracker progressTracker);
	

		
		/// <summary>
		/// Generates the next animation step name
		/// </summary>
		/// <returns>next animation step name eg. Animation Step 1</returns>
		string GenerateNextAnimationFrameName();

		/// <summary>
		/// Maps a GD&amp;T occurrence in the model back to the annotation that created it in the
		/// script.
		/// </summary>
		IAnnotation3d FindAnnotation3DFromGdtNode(ICadGdtOccurrence gdtNode);

		/// <summary>
		/// Maps an overlay text box occurrence back to the script item that created it.
		/// </summary>
		IOverlayTextBox FindOverlayTextBoxFromOverlayTextBoxNode(ICadOverlayTextBoxOccurrence overlayTextBoxNode);

		/// <summary>
		/// Lists which dynamic attributes are used by the actions in this script.
		/// </summary>
		IEnumerable<AttributeUsage> GetAttributeUsages();

		/// <summary>
		/// Sequences are keyed by AnimationSequenceId; removal reports whether a sequence with that
		/// id was found.
		/// </summary>
		void AddAnimationSequence(IAnimationSequence animationSequence, ICadProduct product);
		bool RemoveAnimationSequence(AnimationSequenceId sequenceId, ICadProduct product);

		IAnimationSequence GetAnimationById(AnimationSequenceId sequenceId);

		/// <summary>
		/// Takes the CAD document, not the product, so the change can be applied to the loaded
		/// model.
		/// </summary>
		void UpdateAnimationSequence(IAnimationSequence animationSequence, ICadDocument cadDocument);

		/// <summary>
		/// Finds a frame by its contained view id inside the given sequence only.
		/// </summary>
		IAnimationFrame GetAnimationFrameById(AnimationSequenceId animationSequenceId, ViewId animationFrameContainedViewId);
		
		/// <summary>
		/// Returns an animation frame that exists in one animation sequence, otherwise return null
		/// </summary>
		/// <param name="animationFrameContainedViewId">The animation frame view id which can exist only in one animation sequence</param>
		/// <returns>IAnimationFrame</returns>
		IAnimationFrame GetAnimationFrameById(ViewId animationFrameContainedViewId);

		/// <summary>
		/// Returns the sequence that owns the frame whose contained view has this id.
		/// </summary>
		IAnimationSequence GetAnimationByStepId(ViewId animationFrameContainedViewId);

		/// <summary>
		///  This function Will take in a name, produce a unique name if duplicated in the animation frames
		/// </summary>
		/// <param name="originalFrameName">such as Duplicate of This Step 1</param>
		/// <returns>Duplicate of This Step 2 (will keep increasing the number in the original ste name (Step 1) </returns>
		string GenerateDuplicateAnimationFrameName(string originalFrameName);

		/// <summary>
		/// Number of import actions in the script.
		/// </summary>
		int ImportCount { get; }

		/// <summary>
		/// Number of export actions in the script.
		/// </summary>
		int ExportCount { get; }
		
		/// <summary>
		/// Query actions in script order; ReorderQueries changes that order.
		/// </summary>
		IEnumerable<IQueryCmdArgs> Queries { get; }

		/// <summary>
		/// Broker used to publish document changes; it is settable so the host can attach one after
		/// construction.
		/// </summary>
		IEventBroker EventBroker { get; set; }

		/// <summary>
		/// When updateCadDocument is false, only the script-side id changes and the loaded CAD
		/// document is left as is.
		/// </summary>
		void SetProcessPlanTableId(DynamicAttributeId value, bool updateCadDocument);

		/// <summary>
		/// Replays the single action with this id instead of a full regeneration, and returns its
		/// replay status.
		/// </summary>
		IScriptOutputArgs RegenerateSingleArg(int actionId, ProgressTracker progressTracker);

		/// <summary>
		/// Runs the process planning step on its own, outside a regeneration.
		/// </summary>
		void ExecuteProcessPlanningCommand();

		/// <summary>
		/// Moves the source view to the position of the target view.
		/// </summary>
		void ReorderViews(ViewId source, ViewId target);

		/// <summary>
		/// For all script items made dead by this one, run regeneration and replay without the proscribed CadActionId.
		/// </summary>
		/// <param name="actionId"></param>
		/// <param name="product"></param>
		List<ICadEntity> GatherDeadEntities(int actionId, ICadProduct product);

		/// <summary>
		/// For a given ICadEntity find all the entities that the given ICadEntity depends on.
		/// </summary>
		/// <param name="targetEntity">The ICadEntity for which we want to find the dependent entities.</param>
		/// <param name="cadProduct">The ICadProduct the targetEntity is a part of.</param>
		/// <returns>An IEnumerable of the ICadEntities that the targetEntity depends on.</returns>
		IEnumerable<ICadEntity> FindAllDependentEntities(ICadEntity targetEntity, ICadProduct cadProduct);

		/// <summary>
		/// Generates the next query name.
		/// </summary>
		/// <returns>New unique query name</returns>
		string GenerateNextQueryName();

		/// <summary>
		/// Applies or updates the given actions to a query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <param name="product">The product.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		/// <param name="actions">The actions.</param>
		void ApplyOrUpdateActionsOnQuery(IQueryCmdArgs query, ICadProduct product, ProgressTracker progressTracker, params ICadCommandArgs[] actions);

		/// <summary>
		/// Reverts the contained query actions.
		/// </summary>
		/// <param name="queryId">The query id.</param>
		/// <param name="product">The product.</param>
		/// <param name="actionType">Type of the action.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		void RevertContainedQueryActions(int queryId, ICadProduct product, ECadCommandType actionType, ProgressTracker progressTracker);

		/// <summary>
		/// Removes the query.
		/// </summary>
		/// <param name="queryId">The query id.</param>
		/// <param name="product">The product.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		void RemoveQuery(int queryId, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Updates the query.
		/// </summary>
		/// <param name="queryId">The query id.</param>
		/// <param name="queryName">Name of the query.</param>
		/// <param name="queryExpression">The query expression.</param>
		/// <param name="product">The product.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		void UpdateQuery(int queryId, string queryName, QueryExpression queryExpression, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Refreshes all queries. Rolls back any queries that fail to refresh.
		/// </summary>
		/// <param name="product">The product.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		/// <param name="rollBackActions"/>
		void RefreshQueries(ICadProduct product, ProgressTracker progressTracker, bool rollBackActions = true);

		/// <summary>
		/// Moves the source query to the position of the target query; the ids are query action
		/// ids, not list indexes.
		/// </summary>
		void ReorderQueries(int sourceQueryActionId, int targetQueryActionId, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Determines whether [any query affects object] [the specified object].
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <returns></returns>
		bool AnyQueryAffectsObject(IDynamicObjectWithHierarchy obj);

		/// <summary>
		/// Adds the new annotation.
		/// </summary>
		/// <param name="addAnnotationsCmdArgs">The add annotations CMD args.</param>
		/// <param name="product">The product.</param>
		/// <param name="progressTracker">The progress tracker.</param>
		void AddNewAnnotation(IAddAnnotationsCmdArgs addAnnotationsCmdArgs, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Overlay text box counterpart of AddNewAnnotation.
		/// </summary>
		void AddNewOverlayTextBox(IAddOverlayTextBoxCmdArgs addOverlayTextBoxCmdArgs, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Adds a charm primitive to the script in the same way an annotation is added.
		/// </summary>
		void AddNewCharm(IAddCharmCmdArgs primitiveCmdArgs, ICadProduct product, ProgressTracker progressTracker);

		/// <summary>
		/// Updates the query options.
		/// </summary>
		/// <param name="queryId">The queryId to update the options on.</param>
		/// <param name="logNumberOfResults">Whether or not to log the number of results from this query.</param>
		void UpdateQueryOptions(int queryId, bool logNumberOfResults);

		/// <summary>
		/// change the process name and color of a process step
		/// </summary>
		/// <param name="processStepName"> original process step ActionName </param>
		/// <param name="additionalSceneInfo">the ProcessStepEvaluatedAdditionalSceneInfo to be changed</param>
		void ChangeProcessStepSceneInfo(LinkingText processStepName, ProcessStepEvaluatedAdditionalSceneInfo additionalSceneInfo);
		
		/// <summary>
		/// Removes an InspectionPlanningRecord. This method does not refresh the CAD data.
		/// </summary>
		/// <param name="id">The id of the InspectionPlanningRecord to remove.</param>
		/// <param name="progressTracker">For tracking progress</param>
		void RemoveCharacteristic(Guid id, ProgressTracker progressTracker);

		/// <summary>
		/// Updates the details of an InspectionPlanningRecord. This method does not refresh the CAD data.
		/// </summary>
		/// <param name="id">The id of the InspectionPlanningRecord to update.</param>
		/// <param name="details">The details to update on the InspectionPlanningRecord.</param>
		void UpdateCharacteristicDetails(Guid id, InspectionPlanningDetails details);

		/// <summary>
		/// Forces the inspection planning information in the script document to be fed to the datum controller.  Usually
		/// this will happen at the appropriate part of a refresh, but some UI actions do not require a refresh (such as 
		/// reordering characteristics)
		/// </summary>
		void ForceInspectionPlanningRefresh();

		/// <summary>
		/// Updates which balloons and records are associated with each other. This method does not refresh the CAD data.
		/// </summary>
		/// <param name="id">The id of the InspectionPlanningRecord to update.</param>
		/// <param name="associations">The balloons/bomentries to update the association for</param>
		/// <param name="progressTracker">Used to track progress</param>
		/// <param name="cameraSettings">The camera view the user was in when making the edit</param>
		void UpdateCharacteristicAssociations(Guid id, IEnumerable<InspectionPlanningRecordAssociation> associations,
		                                      ProgressTracker progressTracker, ICameraSettings cameraSettings);

		/// <summary>
		/// Updates the next and containing view information for a characteristic balloon.  
		/// </summary>
		/// <param name="balloon"></param>
		void UpdateCharacteristicBalloonLocation(IBalloon balloon);

		/// <summary>
		/// Gets the inspection planning args command args. Only returns existing args. For creating, use PostMortemHelper.GetCommandArgsForEntity.
		/// </summary>
		/// <returns>The inspection planning command args</returns>
		IInspectionPlanningCmdArgs GetInspectionPlanningCmdArgs(bool createIfMissing);

		/// <summary>
		/// Removes any existing inspection planning cmd args and does not refresh the Cad data.
		/// </summary>
		/// <param name="progressTracker"></param>
		void RemoveInspectionPlanningCmdArgs(ProgressTracker progressTracker);

		/// <summary>
		/// Assigns the target cad component occurrence to a process step based on ActionId. This does not refresh the Cad data.
		/// </summary>
		/// <param name="processStepName"></param>
		/// <param name="occurrence"></param>
		/// <param name="isAdditive"></param>
		void AssignToProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, bool isAdditive);

		/// <summary>
		/// un assign the cadComponentOccurrence to the process step. This does not refresh the Cad Data.
		/// </summary>
		/// <param name="processStepName"></param>
		/// <param name="occurrence"></param>
		/// <param name="product"></param>
		/// <returns></returns>
		bool UnassignFromProcessStep(LinkingText processStepName, ICadComponentOccurrence occurrence, ICadProduct product);

		/// <summary>
		/// User-defined process plan table, exposed as a DataTable for grid editing.
		/// </summary>
		DataTable ProcessPlanningUserDefinedTable { get; }

		/// <summary>
		/// Attribute that holds each part's process plan assignment; SetProcessPlanTableId sets it.
		/// </summary>
		DynamicAttributeId ProcessPlanAttributeId {get;}

		/// <summary>
		/// UI uses this to fill the ImportExportCmdArgs list
		/// </summary>
		IEnumerable<IImportExportCmdArgs> Imports { get; }

		/// <summary>
		/// Export actions that the UI lists next to Imports.
		/// </summary>
		IEnumerable<IImportExportCmdArgs> Exports { get; }

		/// <summary>
		/// Plug-in actions in the script; RefreshPlugInActions re-runs them.
		/// </summary>
		IEnumerable<IExecutePlugInCmdArgs> PlugInActions { get; }

		/// <summary>
		/// Used by Datum controller during an autoballoon replay to insert balloons in the correct order.
		/// </summary>
		/// <param name="sourceCharacteristicId"> Id of the source imejcetion char</param>
		/// <param name="targetCharacteristicId"> Id of the target imejcetion char</param>
		/// <param name="product"> ICadProduct</param>
		/// <param name="progressTracker">ProgressTracker</param>
		void ReorderInspectionCharacteristics(Guid sourceCharacteristicId, Guid targetCharacteristicId, ICadProduct product,
		                                      ProgressTracker progressTracker);

		/// <summary>
		/// Stores each instance's starting transform; instances that are absent from the map keep
		/// what they already had.
		/// </summary>
		void SetInitialPositions(Dictionary<ICadInstance, Matrix4x4> instanceTransformMap, ICadProduct product);

		/// <summary>
		/// Clears the stored starting transform for only the listed instances.
		/// </summary>
		void ClearInitialPositions(IEnumerable<ICadInstance> instances, ICadProduct product);

		/// <summary>
		/// Used for getting the original recipe from the script document
		/// </summary>
		/// <param name="visitor"></param>
		void AcceptVisitor(IRecipeVisitor visitor);
		
		/// <summary>
		/// Re-runs the plug-in actions and returns their combined status.
		/// </summary>
		IScriptOutputArgs RefreshPlugInActions(ProgressTracker progressTracker);
		/// <summary>
		/// Marks the document as needing a regeneration before its CAD data can be trusted to match
		/// the script.
		/// </summary>
		bool Stale { get; set; }
	}
}
