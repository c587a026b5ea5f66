/*
 * Records which object types an attribute is set up for, as a list of object-type and attribute-id
 * tuples with the attribute's data type. Tuples can be queried, listed read-only and removed, and
 * DeepCopy produces a record with its own list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public class AttributeSettingsRecord
    {
        private readonly List<DynamicObjectTypeAttributeIdTuple> tuples = new List<DynamicObjectTypeAttributeIdTuple>();

        public AttributeSettingsRecord(DynamicAttributeId attributeId, IEnumerable<DynamicObjectTypeAttributeIdTuple> tuples, Type dataType)
        {
            AttributeId = attributeId;
            // Copies the given tuples into this record's own list, so later changes to the source
            // don't reach it.
            this.tuples.AddRange(tuples);
            DataType = dataType;
        }

        public AttributeSettingsRecord(DynamicAttributeId attributeId, Type dataType, params DynamicObjectTypeId[] objectTypeIds)
        {
            AttributeId = attributeId;
            // Builds one tuple per object type id, all carrying this record's attribute id.
            tuples.AddRange(objectTypeIds.Select(objectTypeId => new DynamicObjectTypeAttributeIdTuple(objectTypeId, attributeId)));
            DataType = dataType;
        }

        public DynamicAttributeId AttributeId { get; }

        public Type DataType { get; }

        public bool HasObjectType(DynamicObjectTypeId objectTypeId)
        {
            return tuples.Any(t => t.ObjectTypeId == objectTypeId);
        }

        public int TupleCount => tuples.Count;

        public IEnumerable<DynamicObjectTypeAttributeIdTuple> ToTuples()
        {
            return tuples.AsReadOnly();
        }

        public void RemoveTuple(DynamicObjectTypeAttributeIdTuple tuple)
        {
            // Tuples for another attribute are ignored; otherwise List.Remove deletes the first
            // equal tuple, if any.
            if (tuple.AttributeId == AttributeId)
            {
                tuples.Remove(tuple);
            }
        }

        public AttributeSettingsRecord DeepCopy()
        {
            // Goes through the first constructor, so the copy gets its own list and RemoveTuple on
            // one record leaves the other unchanged.
            return new AttributeSettingsRecord(AttributeId, tuples, DataType);
        }
    }
}
