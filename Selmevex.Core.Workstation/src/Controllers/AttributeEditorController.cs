/*
 * Builds and submits an attribute action from the editor form. The constructor fills the connector
 * list and selects one, which makes ShowConnector rebuild the attribute list and the settings
 * grid. Accept turns the selected connector's settings and the checked attributes into an action.
 * It then passes that action to the command through the command container's variables. The
 * existing action, when there is one, is read only to fill the form and as the base that Accept
 * clones.
 */
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Workstation.Controllers
{
    /// <summary>
    /// Fills the attribute editor with the data connectors the toolkit has loaded and, for the
    /// one chosen, its settings and the attributes it supports, and makes the recipe action when
    /// the editor is accepted: a new "Add Data Connector" action (action id -1), or the action
    /// with the id given, with the connector's settings as options and each checked attribute
    /// for the object types it applies to. The action is handed to Trans_AddUpdateAttributes
    /// ("UserInterfaceAttributeSettings"), which puts it in the recipe.
    /// </summary>
    public class AttributeEditorController
    {
        private readonly AttributeEditorForm form;
        private readonly IScriptDocument commandContainer;
        private readonly IUserInputService userInputService;
        private readonly IAddAttributesCmdArgs existing;

        public AttributeEditorController(ICadScriptDocument recipe, int actionId, AttributeEditorForm form, IScriptDocument commandContainer, IToolkitFactory toolkitFactory, IUserInputService userInputService)
        {
            this.form = form;
            this.commandContainer = commandContainer;
            this.userInputService = userInputService;
            // Stays null both for action id -1 and when the id's command argument is not an
            // IAddAttributesCmdArgs, so either case edits as a new action.
            existing = actionId == -1 ? null : recipe.GetCommandArgByActionId(actionId) as IAddAttributesCmdArgs;

            form.Connectors.DisplayMember = nameof(IAttributeDataConnector.DisplayName);
            foreach (IAttributeDataConnector connector in toolkitFactory.GetAllAttributeDataConnectors())
                form.Connectors.Items.Add(connector);
            // The handler is attached before the initial selection is set, so that selection can
            // fill the attribute list and the settings.
            form.Connectors.SelectedIndexChanged += (sender, e) => ShowConnector();
            // Prefers the connector the existing action used; otherwise the first connector, or
            // null when none are loaded.
            form.Connectors.SelectedItem = form.Connectors.Items.Cast<IAttributeDataConnector>().FirstOrDefault(c => c.Id == existing?.DataConnectorId)
                                           ?? form.Connectors.Items.Cast<object>().FirstOrDefault();
            form.Accepted += (sender, e) => Accept();
        }

        private IAttributeDataConnector Connector => form.Connectors.SelectedItem as IAttributeDataConnector;

        private void ShowConnector()
        {
            form.Attributes.Items.Clear();
            IAttributeDataConnector connector = Connector;
            form.ConnectorPreferences.SelectedObject = connector?.Preferences;
            if (connector == null)
                return;
            // The existing action's options are loaded only into the connector it was made for;
            // any other connector shows its own current preferences.
            if (existing != null && existing.DataConnectorId == connector.Id)
                PreferenceOptionMapper.SetPreferencesFromOptions(existing, connector.Preferences);
            foreach (IDynamicAttributeInfo attribute in connector.SupportedAttributes.OrderBy(a => a.SortIndex))
            {
                // An attribute is checked when the existing action already has a record with the
                // same attribute type id.
                bool chosen = existing?.AttributeRecords.Any(r => r.AttributeId == attribute.AttributeType.Id) ?? false;
                form.Attributes.Items.Add(new AttributeChoice(attribute), chosen);
            }
        }

        private void Accept()
        {
            IAttributeDataConnector connector = Connector;
            if (connector == null)
                return;
            // When there is no existing action, or its clone is not an AddAttributesCmdArgs, a new
            // action is made.
            var action = existing?.Clone() as AddAttributesCmdArgs ?? new AddAttributesCmdArgs(CadCommandNames.AddAttributesCmd);
            // The ToList copy lets records be removed while looping; clearing them means only the
            // attributes checked now end up in the action.
            foreach (var record in action.AttributeRecords.ToList())
                action.RemoveAttribute(record.AttributeId);
            action.DataConnectorId = connector.Id;
            if (connector.Preferences != null)
                PreferenceOptionMapper.SetOptionsFromPreferences(action, connector.Preferences);
            foreach (AttributeChoice choice in form.Attributes.CheckedItems)
            {
                IDynamicAttributeType attributeType = choice.Attribute.AttributeType;
                // Each record holds the attribute type's id and data type, plus the ids of every
                // object type it applies to.
                action.AddAttribute(new AttributeSettingsRecord(attributeType.Id, attributeType.DataType, choice.Attribute.ApplicableObjectTypes.Select(t => t.Id).ToArray()));
            }

            // Both variables must be set before the command runs.
            commandContainer.SetVariable<IAddAttributesCmdArgs>(VariableNames.UserInterfaceAttributeSettings, action);
            commandContainer.SetVariable(VariableNames.SelectedDeploymentSettingsActionId, action.ActionId);
            ICommandOutputArgs output = commandContainer.ExecuteCommand("Trans_AddUpdateAttributes");
            if (!output.Success)
                userInputService.ShowErrorMessage(output.ErrorMessage, "Add Attributes");
        }

        /// <summary>
        /// An attribute in the editor's list, shown by its name.
        /// </summary>
        private class AttributeChoice
        {
            public AttributeChoice(IDynamicAttributeInfo attribute)
            {
                Attribute = attribute;
            }

            public IDynamicAttributeInfo Attribute { get; }

            /// <summary>
            /// The list shows each choice by this text.
            /// </summary>
            public override string ToString() => Attribute.AttributeType.DisplayName;
        }
    }
}
