/*
 * Fingerprint-based arguments that change attribute values, tied to one object type through
 * ApplicableObjectTypeId. Values are added or updated, read and removed by attribute id, while
 * deleted attributes are listed separately as LateBindingAttributeId values.
 */
using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Interfaces;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IChangeAttributesCommandArgs : IFingerprintBasedArgs
    { 
        #region Public Properties

        DynamicObjectTypeId ApplicableObjectTypeId { get; }
        IEnumerable<ModifiedAttributeValue> AttributeValues { get; }
        ISetAttributesData Settings { get; }
        IEnumerable<LateBindingAttributeId> DeletedAttributes { get; }
        #endregion

        void AddOrUpdateAttributeValue(ModifiedAttributeValue modifiedAttributeValue);

        ModifiedAttributeValue GetAttributeValue(DynamicAttributeId attributeId);
        void RemoveAttributeValueById(DynamicAttributeId attributeId);
    }
}
