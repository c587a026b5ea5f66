using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary> Interface for the command that adds attributes </summary>
    public interface IAddAttributesCmd : ICommand
    {
        /// <summary> Method to get the arguments of a data connector for the given action </summary>
        /// <param name="dataConnectorId"></param>
        /// <param name="actionId"></param>
        IAddAttributesCmdArgs GetAttributeDataConnector(AttributeDataConnectorId dataConnectorId, int actionId);

        /// <summary> Method to get the first arguments that use the given data connector </summary>
        /// <param name="dataConnectorId"></param>
        IAddAttributesCmdArgs GetFirstAttributeDataConnectorWithId(AttributeDataConnectorId dataConnectorId);
    }

    /// <summary>
    /// Arguments for adding attributes: attribute records grouped by object type, with an optional
    /// data connector.
    /// </summary>
    public interface IAddAttributesCmdArgs : ICadCommandArgs, IArgsWithOptions
    {
        #region Public Properties

        /// <summary> Gets the attribute records </summary>
        IList<AttributeSettingsRecord> AttributeRecords { get; }

        /// <summary> Gets the object type and attribute id pairs </summary>
        IEnumerable<DynamicObjectTypeAttributeIdTuple> AttributeTuples { get; }

        /// <summary> Gets or sets the data connector id </summary>
        AttributeDataConnectorId DataConnectorId { get; set; }
        #endregion

        /// <summary>
        /// Changes to the attribute list go through these methods because AttributeRecords has no
        /// setter.
        /// </summary>
        void AddAttribute(AttributeSettingsRecord record);

        void RemoveAttribute(DynamicAttributeId attributeId);

        /// <summary>
        /// Removes the object type and attribute id pair given.
        /// </summary>
        void RemoveObjectType(DynamicObjectTypeAttributeIdTuple tuple);

        /// <summary>
        /// Returns the data connector that DataConnectorId refers to.
        /// </summary>
        IAttributeDataConnector GetDataConnector();
    }
}
