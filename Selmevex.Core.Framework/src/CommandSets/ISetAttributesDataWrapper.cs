/*
 * Groups attribute edits by dynamic object type and exposes one ISetAttributesData per type
 * through AllData and GetData. Each modifier takes the object type id first, naming the type whose
 * data the edit targets. DataChanged reports changes to listeners. DeletedAttributesDirty is a
 * settable flag kept next to the deleted-attribute count, and the whole wrapper can be cloned.
 */
using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Minimal interface to the SetAttributesDataWrapper class.  Used by ISetAttributesCmdArgs.
    /// </summary>
    public interface ISetAttributesDataWrapper : ICloneable
    {
        IEnumerable<KeyValuePair<DynamicObjectTypeId, ISetAttributesData>> AllData { get; }
        event EventHandler<EventArgs> DataChanged;

        // Interogators
        ISetAttributesData GetData(DynamicObjectTypeId objectTypeId);


        // Modifiers
        int AttributeValueCount { get; }
        void AddOrUpdateAttributeValue(DynamicObjectTypeId objectTypeId, ModifiedAttributeValue modifiedAttributeValue);


        int DeletedAttributeCount { get; }
        bool DeletedAttributesDirty { get; set; }
        void AddDeletedAttribute(DynamicObjectTypeId objectTypeId, LateBindingAttributeId lateBindingAttributeId);
        void RemoveDeletedAttribute(DynamicObjectTypeId objectTypeId, LateBindingAttributeId lateBindingAttributeId);
        void SetAttributeDeleteMode(DynamicObjectTypeId objectTypeId, AttributeDeleteMode mode);
    }
}
