/*
 * Names of variables, grouped by what they hold: the open project, rendering and input services,
 * the recipe and the selected command, settings for each command, selection, queries, animation,
 * import and export, and inspection planning. Each value is spelled exactly like its constant's
 * name, so the key string and the code name never differ.
 */
namespace Selmevex.Core.Framework.Utility
{
    public static class VariableNames
    {
        /// <summary>
        /// Project entries: the document, its file name, and whether it has been saved.
        /// </summary>
        public const string ProjectDoc = "ProjectDoc";
        public const string CurrentProjectFileName = "CurrentProjectFileName";
        public const string IsProjectSaved = "IsProjectSaved";

        /// <summary>
        /// Service entries for rendering, user input, tree objects and the render view.
        /// </summary>
        public const string RenderToolkit = "RenderToolkit";
        public const string UserInputService = "UserInputService";
        public const string TreeObjectProvider = "TreeObjectProvider";
        public const string RenderView = "RenderView";
        

        public const string SelectedCadCommandName = "SelectedCadCommandName";
        public const string Recipe = "Recipe";
        public const string WindowManager = "WindowManager";

        
        /// <summary>
        /// Settings keys, one per command context. This value equals
        /// CommandParameterNames.UIReorganizeSettings, so either constant gives the same key.
        /// </summary>
        public const string InspectorReorganizeSettings = "InspectorReorganizeSettings";
        public const string InspectorAttributeSettings = "InspectorAttributeSettings";
        public const string WorkspaceAttributeSettings = "WorkspaceAttributeSettings";
        public const string InspectorAnnotationSettings = "InspectorAnnotationSettings";
        public const string CreateAssemblySettings = "CreateAssemblySettings";
        public const string AssemblyTreeDragDropSettings = "AssemblyTreeDragDropSettings";
        public const string CollapseAssemblySettings = "CollapseAssemblySettings";
        public const string UncollapseAssemblySettings = "UncollapseAssemblySettings";
        public const string DeepCopyInPlaceSettings = "DeepCopyInPlaceSettings";

        public const string AssemblyTree = "AssemblyTree";
        public const string AssemblyTreeObsolete = "AssemblyTreeObsolete";

        /// <summary>
        /// Four separate delete settings keys: general, context reorganize, inspector, and no
        /// delete.
        /// </summary>
        public const string DeleteSettings = "DeleteSettings";
        public const string ContextDeleteReorganizeSettings = "ContextDeleteReorganizeSettings";
        public const string InspectorDeleteSettings = "InspectorDeleteSettings";
        public const string NoDeleteSettings = "NoDeleteSettings";

        public const string InspectorTessellationSettings = "InspectorTessellationSettings";


        /// <summary>
        /// Selection entries: the core list, the root selection and a target location.
        /// </summary>
        public const string CoreSelectionList = "CoreSelectionList";
        public const string RootSelection = "RootSelection";
        public const string TargetLocation = "TargetLocation";

        public const string QuerySettings = "QuerySettings";

        public const string SelectedDeploymentSettingsActionId = "SelectedDeploymentSettingsActionId";
        public const string UserInterfaceAttributeSettings = "UserInterfaceAttributeSettings";
        public const string DefaultImportDirectory = "DefaultImportDirectory";
        public const string DefaultExportDirectory = "DefaultExportDirectory";

        public const string ContextView = "ContextView";

        public const string AnimationEngine = "AnimationEngine";
        public const string ViewSelection = "ViewSelection";
        public const string ContextAnimationFrame = "ContextAnimationFrame";

        public const string Clipboard = "Clipboard";

        /// <summary>
        /// These equal the output of bool.ToString() for true and false, so a flag kept as text
        /// compares directly with that output; Null is the text form for null.
        /// </summary>
        public const string True = "True";
        public const string False = "False";
        public const string Null = "Null";

        public const string QueryName = "QueryName";

        /// <summary>
        /// Ids of the selected import and export actions.
        /// </summary>
        public const string SelectedImportActionId = "SelectedImportActionId";
        public const string SelectedExportActionId = "SelectedExportActionId";
        //export
        public const string ContextQueryId = "ContextQueryId"; //transform export
        public const string SourceQueryId = "SourceQueryId"; //transform export
        public const string TargetQueryId = "TargetQueryId"; //transform export

        /// <summary>
        /// Inspection planning entries: the ids of the created and selected characteristics, and
        /// the plan settings.
        /// </summary>
        public const string CreatedInspectionCharacteristicId = "CreatedInspectionCharacteristicId";
        public const string SelectedInspectionCharacteristicId = "SelectedInspectionCharacteristicId";
        public const string InspectionPlanSettings = "InspectionPlanSettings";

        /// <summary>
        /// The same string as CommandParameterNames.SetInitialPosition, so both constants name the
        /// same key.
        /// </summary>
        public const string SetInitialPosition = "SetInitialPosition";
        public const string Ide_GeneralPreferences = "Ide_GeneralPreferences";
    }
}
