/*
 * Connects the inspector's reorganize and simplify tool view models to recipe commands in the
 * state table, and builds the inspection and process planning tab controllers on the same state
 * table. The reorganize tool's settings are copied into state-table variables whenever the tool
 * changes, and its Apply command has a binding override that points it at those variables. The
 * simplify command has both settings parameters rebound to other variables, so the reorganize
 * tool's copied settings never reach it. Selection changes go the other way: the selected entities
 * are handed to the mapper, which fills the reorganize tool from the recipe.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Animation;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Interfaces;
using Selmevex.Core.Workstation.LegacyCommands;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The transformation inspector: it opens the inspection planning and process planning tabs
    /// and gives the inspector its reorganize tools. The reorganize tool applies its reorganize
    /// and delete settings ("InspectorReorganizeSettings", "InspectorDeleteSettings", kept as the
    /// tool's) to what is selected (Trans_ApplyReorganizeAction); the simplify tool deletes the
    /// parts smaller than its threshold (Trans_ApplySimplifyAction). When the selection changes,
    /// the reorganize tool shows the delete the recipe already makes of what is selected.
    /// </summary>
    public class TransformationInspectorController
    {
        private readonly IScriptDocument stateTable;
        private readonly ICadBaseController appController;
        private readonly ReorganizeSettingsMapper mapper;
        private readonly IBasicSelection selection;
        private readonly ReorganizeToolViewModel reorganizeTool = new ReorganizeToolViewModel();
        /// <summary>
        /// The simplify tool starts fixed on deleting parts below the threshold. Its settings are
        /// never copied into the state table, because only the reorganize tool's PropertyChanged is
        /// handled.
        /// </summary>
        private readonly ReorganizeToolViewModel simplifyTool = new ReorganizeToolViewModel { RestructureType = RestructureType.Delete, DeleteAction = EPartDeletionMode.DELETELESSTHAN };

        public TransformationInspectorController(ISelmevexTreeControlObsolete treeControlObsolete, ISelmevexTreeControl treeControl, RenderController renderController,
            IScriptDocument stateTable, ITransformationInspectorView inspectorView, ITreeObjectProvider treeObjectProvider, ICadBaseController appController,
            IUserInputService userInputService, ReorganizeSettingsMapper mapper, IBasicSelection selection, IAnimationEngine animationEngine,
            ObjectTypeFilter filter, MainWindowViewModel mainWindowViewModel)
        {
            this.stateTable = stateTable;
            this.appController = appController;
            this.mapper = mapper;
            this.selection = selection;
            // The dispatcher is captured on the thread that builds the controller and is shared by
            // both command wrappers and the inspection tab.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            inspectorView.ReorganizeToolViewModel = reorganizeTool;
            inspectorView.SimplifyToolViewModel = simplifyTool;
            // NoDeleteSettings holds null, and the simplify command's delete-settings parameter is
            // bound to it below.
            stateTable.SetVariable<DeleteSettings>(VariableNames.NoDeleteSettings, null);
            // This is called once by hand so both inspector variables hold the tool's initial
            // settings before the commands are added and before any property changes. The null
            // arguments are never read.
            ToolSettingsChanged(null, null);
            reorganizeTool.PropertyChanged += ToolSettingsChanged;
            var apply = stateTable.AddCommand("Trans_ApplyReorganizeAction", new ApplyReorganizeActionCommand(reorganizeTool));
            // The override makes the apply command take its delete settings from
            // InspectorDeleteSettings, which ToolSettingsChanged keeps current.
            stateTable.OverrideBinding(apply, CommandParameterNames.UIDeleteSettings, VariableNames.InspectorDeleteSettings);
            reorganizeTool.ApplyCommand = new CoreCommandWrapper(stateTable, apply, dispatcher);
            var simplify = stateTable.AddCommand("Trans_ApplySimplifyAction", new ApplyReorganizeActionCommand(simplifyTool));
            // Both settings parameters of the simplify command are rebound: the reorganize
            // settings to VariableNames.Null and the delete settings to NoDeleteSettings.
            stateTable.OverrideBinding(simplify, CommandParameterNames.UIReorganizeSettings, VariableNames.Null);
            stateTable.OverrideBinding(simplify, CommandParameterNames.UIDeleteSettings, VariableNames.NoDeleteSettings);
            simplifyTool.ApplyCommand = new CoreCommandWrapper(stateTable, simplify, dispatcher);

            // The provider is stored before the tab controllers are built, since they receive the
            // same state table.
            stateTable.SetVariable(VariableNames.TreeObjectProvider, treeObjectProvider);
            InspectionPlanningTab = new InspectionPlanningTabController(selection, appController, stateTable, inspectorView, userInputService, dispatcher);
            ProcessPlanningTab = new ProcessPlanningTabController(selection, appController, stateTable, inspectorView, treeControlObsolete, treeControl,
                userInputService, renderController.MvcView, renderController, animationEngine);

            // Selected items are resolved to entities of the current CAD product. Items whose id
            // is not found, or every item when there is no product, are dropped, so the mapper may
            // get an empty list.
            selection.SelectionChanged += (sender, e) =>
                mapper.ShowRecipeSettings(appController.CadScriptDocument, selection.Select(item => appController.CadProduct?.EntityById(item.EntityId)).Where(entity => entity != null).ToList(), reorganizeTool);
        }

        public InspectionPlanningTabController InspectionPlanningTab { get; }

        public ProcessPlanningTabController ProcessPlanningTab { get; }

        private void ToolSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both variables are rewritten on any property change of the reorganize tool, whatever
            // property changed, because the event args are ignored.
            stateTable.SetVariable<IReorganizeSettings>(VariableNames.InspectorReorganizeSettings, mapper.ToReorganizeSettings(reorganizeTool));
            stateTable.SetVariable(VariableNames.InspectorDeleteSettings, mapper.ToDeleteSettings(reorganizeTool));
        }
    }
}
