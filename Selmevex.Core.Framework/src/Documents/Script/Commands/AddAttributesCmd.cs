using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents.Script.CommandArgs;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.Commands
{
    /// <summary>
    /// Adds the attributes of a data connector to the recipe's CAD document: for each attribute of
    /// an action and each object type it names, every object of that type (the workspace, the
    /// components) gets the value the connector gives for it, set with the action as its source.
    /// A connector that is not loaded or goes offline fails its action; the others go on.
    /// </summary>
    [CoreCommandSetMember(CadCommandNames.AddAttributesCmd)]
    public class AddAttributesCmd : CadCommand, IAddAttributesCmd
    {
        public AddAttributesCmd()
            : base(CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.AddAttributesCmd), CadCommandNames.GetUserFriendlyActionNameFromCommandName(CadCommandNames.AddAttributesCmd), 0, 0)
        {
        }

        public override string CommandName => CadCommandNames.AddAttributesCmd;

        public override ICommandArgs CreateCommandArgs()
        {
            return new AddAttributesCmdArgs(CommandName);
        }

        public IAddAttributesCmdArgs GetAttributeDataConnector(AttributeDataConnectorId dataConnectorId, int actionId)
        {
            return CommandArgsList.OfType<IAddAttributesCmdArgs>().FirstOrDefault(a => a.DataConnectorId == dataConnectorId && a.ActionId == actionId);
        }

        public IAddAttributesCmdArgs GetFirstAttributeDataConnectorWithId(AttributeDataConnectorId dataConnectorId)
        {
            return CommandArgsList.OfType<IAddAttributesCmdArgs>().FirstOrDefault(a => a.DataConnectorId == dataConnectorId);
        }

        public override ICommandOutputArgs ExecuteCommand(IScriptDocument recipe, IEnumerable<ICommandArgs> argsList, ProgressTracker progressTracker, bool refreshErrorChecking = true)
        {
            ICommandOutputArgs output = CoreCommandOutputArgs.SucceededArgs;
            List<IAddAttributesCmdArgs> actions = argsList.OfType<IAddAttributesCmdArgs>().Where(a => a.ExecuteMode != EExecuteType.NoAction).ToList();
            ICadDocument cadDocument = CoreToolkitFactory.Instance.GetCadDocument() as ICadDocument;
            progressTracker.Init(actions.Count);
            foreach (IAddAttributesCmdArgs recipeArgs in actions)
            {
                var args = (IAddAttributesCmdArgs)recipeArgs.Preprocess(CoreToolkitFactory.Instance.PreprocessorVariables);
                IAttributeDataConnector connector = args.GetDataConnector();
                string targetName = connector?.DisplayName ?? args.DataConnectorId.ToString();
                progressTracker.SetStatus($"{UserFriendlyActionName} '{targetName}'...");
                string error = cadDocument == null ? "There is no CAD document for the recipe to work on."
                    : connector == null ? $"The data connector {args.DataConnectorId} is not loaded."
                    : Connect(connector, args) ?? SetAttributes(cadDocument, connector, args);
                if (error != null)
                    AddFailure(output, recipeArgs, targetName, error);
                progressTracker.FinishedItem();
            }

            return output;
        }

        /// <summary>
        /// Loads the connector's data for the action's attributes; its message when it is offline.
        /// </summary>
        private static string Connect(IAttributeDataConnector connector, IAddAttributesCmdArgs args)
        {
            ICommandOutputArgs connectOutput = CoreCommandOutputArgs.SucceededArgs;
            connector.InitializeData(connectOutput);
            connector.InitializeSupportedAttributes(args.AttributeRecords, connectOutput);
            if (connector.CurrentStatus.State != AttributeDataConnectorState.Offline)
                return null;
            return string.IsNullOrEmpty(connector.CurrentStatus.Message) ? connectOutput.ErrorMessage : connector.CurrentStatus.Message;
        }

        /// <summary>
        /// Sets each attribute of the action on the objects of its types that the connector has a
        /// value for; the connector's message when it has no such attribute.
        /// </summary>
        private string SetAttributes(ICadDocument cadDocument, IAttributeDataConnector connector, IAddAttributesCmdArgs args)
        {
            ICadProduct product = cadDocument.GetProduct();
            List<ICadEntity> entities = new[] { cadDocument.Workspace }.Concat(product.AllEntities).Distinct().ToList();
            try
            {
                foreach (DynamicObjectTypeAttributeIdTuple tuple in args.AttributeTuples)
                {
                    foreach (ICadEntity entity in entities.Where(e => e.ObjectType.Id == tuple.ObjectTypeId))
                    {
                        object value = connector.GetValue(entity, tuple.AttributeId);
                        if (value == null)
                            continue;
                        product.AddImportedAttributeValue(entity, tuple.AttributeId, connector.GetSupportedAttribute(tuple.AttributeId).AttributeType.DataType, args.ActionId, null);
                        entity.SetAttributeValue(tuple.AttributeId, value, args.ActionId);
                        LoggingDocument.Instance.Log(LoggingLevel.Info, "attributes", string.Format(CultureInfo.InvariantCulture,
                            "{0} action {1} set '{2}' = '{3}' on {4}.", UserFriendlyActionName, args.ActionId, tuple.AttributeId.Name, entity.GetAttributeValueAsText(tuple.AttributeId), entity));
                    }
                }
            }
            catch (AttributeDataConnectorException exception)
            {
                return exception.Message;
            }

            return null;
        }
    }
}
