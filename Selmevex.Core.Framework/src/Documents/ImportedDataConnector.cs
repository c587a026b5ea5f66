using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Supplies the values of attributes imported from CAD files and by plug-ins. The values are
    /// held by the entities (CadDocEntity); this connector gives them an attribute type on the
    /// entity's dynamic object type, so they are read and set like any other dynamic attribute.
    /// </summary>
    public class ImportedDataConnector : AttributeDataConnector
    {
        public static ImportedDataConnector Instance { get; } = new ImportedDataConnector();

        private ImportedDataConnector()
            : base(KnownDataConnectorIds.Imported, new AttributeDataConnectorModel(() => null, () => null, null))
        {
        }

        public override string DisplayName => "Imported";

        /// <summary>
        /// Makes sure the object type carries the imported attribute and records the creating
        /// action on it. The first data type seen for an id is kept.
        /// </summary>
        public IDynamicAttributeType RegisterImportedAttribute(IDynamicObjectType objectType, DynamicAttributeId attributeId, Type dataType, int creatingActionId)
        {
            var attributeType = objectType.GetAttribute(attributeId);
            if (attributeType == null)
            {
                var supportedAttribute = GetSupportedAttribute(attributeId);
                if (supportedAttribute == null)
                {
                    attributeType = new DynamicAttributeType(this, attributeId, attributeId.Name, dataType, isSystemAttribute: false);
                    AddSupportedAttribute(new AttributeWiring(attributeType, new CoreDynamicObjectTypeCollection { objectType })
                    {
                        GetValueDelegate = GetImportedValue,
                        RevertValueDelegate = RevertImportedValue
                    });
                }
                else
                {
                    attributeType = supportedAttribute.AttributeType;
                    if (!supportedAttribute.ApplicableObjectTypes.CanApplyToObjectType(objectType))
                        supportedAttribute.ApplicableObjectTypes.Add(objectType);
                }
                objectType.AddAttribute(attributeType);
            }

            attributeType.SetCreatingActionId(creatingActionId);
            return attributeType;
        }

        /// <summary>
        /// The value is stored under the setting action, which then also counts as a creator of
        /// the attribute type.
        /// </summary>
        public override void SetValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value, int actionId)
        {
            if (nativeAndDynamicObjectContext is CadDocEntity entity)
                entity.StoreImportedAttributeValue(attributeId, value, actionId);
            else
                ((ICadEntity)nativeAndDynamicObjectContext).AddImportedAttributeValue(attributeId.Name, value, actionId);
            GetSupportedAttribute(attributeId)?.AttributeType.SetCreatingActionId(actionId);
        }

        private static object GetImportedValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            return (nativeAndDynamicObjectContext as ICadEntity)?.GetImportedAttributeValue(attributeId);
        }

        /// <summary>
        /// Puts the given value back under the action that last stored one.
        /// </summary>
        private static void RevertImportedValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            if (nativeAndDynamicObjectContext is CadDocEntity entity)
                entity.StoreImportedAttributeValue(attributeId, value, entity.GetImportedAttributeActionId(attributeId));
        }
    }
}
