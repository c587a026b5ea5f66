/*
 * Keeps the Workspace view model in step with the recipe and the current document. It rebuilds the
 * connector list and the attribute list after every executed command and on new-document,
 * project-load and model-load events. Connectors are read from the args of the first
 * add-attributes command in the recipe. After each rebuild the chosen connector is restored by its
 * action id, and every change of choice is written to the command container. Adding attributes and
 * removing a connector are both gated on the main window's edit flag.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Applications;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Workstation.Interfaces;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// The Workspace panel: the data connectors the recipe deploys (its "Add Data Connector"
    /// actions) and the workspace's attributes, made again after each command and project change.
    /// The connector chosen is the one the attribute commands work on
    /// ("SelectedDeploymentSettingsActionId"); removing it runs Trans_RemoveSelectedDataConnector
    /// once the user agrees. It gives the table viewer the project's document.
    /// </summary>
    public class WorkspaceController
    {
        private readonly ICadBaseController appController;
        private readonly IUserInputService userInputService;
        private readonly MainWindowViewModel mainWindowViewModel;

        public WorkspaceController(IWorkspaceView workspaceView, ICadBaseController appController, IUserInputService userInputService, IBasicSelection selection, MainWindowViewModel mainWindowViewModel)
        {
            this.appController = appController;
            this.userInputService = userInputService;
            this.mainWindowViewModel = mainWindowViewModel;
            // The table viewer reads the document through this delegate, so it gets whatever
            // document the controller has at the time of the call.
            mainWindowViewModel.TableViewerModel.GetDocument = () => appController.CadDocument;
            ViewModel.RemoveItemCommand = new DumbCommand(RemoveItem);
            ViewModel.AddAttributesCommand = new DumbCommand(() =>
            {
                // The attribute editor command runs only while attributes can be edited; otherwise
                // the click does nothing.
                if (mainWindowViewModel.CanEditAttributes)
                    appController.CommandContainer.ExecuteCommand("Trans_ShowAttributeEditor");
            });
            // Subscribed before the first Update, so a selection set during that rebuild is also
            // written to the command container.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            workspaceView.ViewModel = ViewModel;
            // Every executed command triggers a full rebuild.
            appController.CommandContainer.CommandExecuted += (sender, e) => Update();
            appController.BrokeredEvent += (sender, e) =>
            {
                if (e.EventType == BrokeredEventType.NewDocument || e.EventType == BrokeredEventType.ProjectLoad || e.EventType == BrokeredEventType.ModelLoad)
                    Update();
            };
            Update();
        }

        /// <summary>
        /// Whether a project's exports are made again when their template changes (a setting
        /// for template development); the exports are the Core Service's runs of the recipe.
        /// </summary>
        public static bool AutoRefreshExports { get; set; }

        public WorkspaceViewModel ViewModel { get; } = new WorkspaceViewModel();

        public void Update()
        {
            // The chosen action id is kept across the clear, with -1 meaning none. If that
            // connector is gone after the rebuild, SelectedItem becomes null.
            int chosen = ViewModel.SelectedItem?.ActionId ?? -1;
            ViewModel.Items.Clear();
            var recipe = appController.CadScriptDocument;
            // Only the first command with the add-attributes name is read. With no recipe or no
            // such command, the list is empty.
            var connectors = recipe?.FindFirstCommandWithName(CadCommandNames.AddAttributesCmd)?.CommandArgsList.OfType<IAddAttributesCmdArgs>() ?? Enumerable.Empty<IAddAttributesCmdArgs>();
            foreach (IAddAttributesCmdArgs connector in connectors)
                ViewModel.Items.Add(new WorkspaceItem(connector.ActionId, connector.GetDataConnector()?.DisplayName ?? connector.DataConnectorId.ToString(), connector.AttributeRecords.Count));
            ViewModel.SelectedItem = ViewModel.Items.FirstOrDefault(i => i.ActionId == chosen);

            ViewModel.Attributes.Clear();
            ICadEntity workspace = appController.CadDocument?.Workspace;
            // The attribute list stays empty when there is no document or no workspace.
            if (workspace == null)
                return;
            // Only attribute types the workspace actually has are listed, each shown as text.
            foreach (var attributeType in workspace.ObjectType.Attributes.Where(a => workspace.HasAttribute(a.Id)))
                ViewModel.Attributes.Add(new WorkspaceAttribute(attributeType.DisplayName, workspace.GetAttributeValueAsText(attributeType.Id)));
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of SelectedItem is forwarded, as -1 when nothing is chosen.
            if (e.PropertyName == nameof(WorkspaceViewModel.SelectedItem))
                appController.SetVariableInCommandContainer(VariableNames.SelectedDeploymentSettingsActionId, ViewModel.SelectedItem?.ActionId ?? -1);
        }

        private void RemoveItem()
        {
            WorkspaceItem item = ViewModel.SelectedItem;
            // Nothing happens without a chosen item or while either edit flag is off.
            if (item == null || !ViewModel.CanRemoveItems || !mainWindowViewModel.CanEditAttributes)
                return;
            string question = string.Format(CultureInfo.CurrentCulture, "Remove the data connector '{0}' and the attributes it adds from the recipe?", item.ConnectorName);
            // Declining ends here without running the command.
            if (!userInputService.AskYesNoQuestion(question, "Remove Data Connector", false))
                return;
            // Only a failed result is shown to the user; this method does not rebuild the panel
            // itself.
            ICommandOutputArgs output = appController.CommandContainer.ExecuteCommand("Trans_RemoveSelectedDataConnector");
            if (!output.Success)
                userInputService.ShowErrorMessage(output.ErrorMessage, "Remove Data Connector");
        }
    }
}
