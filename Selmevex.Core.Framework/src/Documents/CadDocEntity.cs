/*
 * Base class for what every document entity shares: identity, name, creating action id, owner
 * document and attribute storage. Imported values are kept in a dictionary keyed by attribute id,
 * each with the action that brought it. Ids not yet registered on the object type wait in
 * pendingImports until FinishAttributeImport hands them to ImportedDataConnector, so callers add
 * values first and finish the import afterwards. Offline values and original values are kept
 * apart, and they are read and written as XML in the same value format, where each value names its
 * attribute by index into a shared id table. All other attribute work is forwarded to a
 * DynamicObject that is built on first use and rebuilt whenever the object type changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.CustomEventArgs;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Base of every entity of a CAD document: id, name, creating action, owner document and the
    /// dynamic attributes. Attribute access goes through the entity's dynamic object type; values
    /// imported from a CAD file are held here and reach the type through ImportedDataConnector
    /// once FinishAttributeImport has run.
    /// </summary>
    [Serializable]
    public abstract class CadDocEntity : ICadEntity
    {
        #region Fields

        /// <summary>
        /// Keyed by attribute id, so importing the same name again replaces the value and its
        /// action id instead of adding a second entry.
        /// </summary>
        private readonly Dictionary<DynamicAttributeId, ImportedValue> importedValues = new Dictionary<DynamicAttributeId, ImportedValue>();
        // Imported ids whose attribute type has not been registered yet, in the order they came.
        private readonly List<DynamicAttributeId> pendingImports = new List<DynamicAttributeId>();
        /// <summary>
        /// Offline values carry no action id; WriteOfflineAttributeValues stores -1 for each of
        /// them.
        /// </summary>
        private readonly Dictionary<DynamicAttributeId, object> offlineValues = new Dictionary<DynamicAttributeId, object>();
        // The attribute wrapper is made again when needed; it stays with the process that made it.
        [NonSerialized]
        private DynamicObject dynamicObject;
        /// <summary>
        /// Set by the constructor, by the OwnerCadDoc setter, which notifies, or by
        /// SetOwnerCadDocNoUpdate, which does not.
        /// </summary>
        private ICadDocument ownerCadDoc;

        #endregion Fields

        protected CadDocEntity(ICadDocument ownerCadDoc, int id)
        {
            this.ownerCadDoc = ownerCadDoc;
            Id = id;
            // -1 marks an entity with no creating action yet. AddImportedAttributeValue without an
            // explicit action id uses whatever this holds.
            ActionId = -1;
        }

        #region ICadEntity

        public int Id { get; private set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Ordinal, case-sensitive comparison; a null Name matches only a null value.
        /// </summary>
        public bool MatchesName(string value)
        {
            return string.Equals(Name, value, StringComparison.Ordinal);
        }

        public abstract EntityType TypeOfEntity { get; }

        public void ForceSetNameToBeRoot()
        {
            Name = "root";
        }

        /// <summary>
        /// The name is set through the virtual Name property, so a subclass override of Name
        /// receives "root".
        /// </summary>
        public void ForceSetIdAndNameToBeRoot(int id)
        {
            Id = id;
            ForceSetNameToBeRoot();
        }

        /// <summary>
        /// Gives a copy the id of the entity it was copied from.
        /// </summary>
        protected void KeepId(int id)
        {
            Id = id;
        }

        public void NotifyObservers(int? ownerId, DocUpdateType docUpdateType)
        {
            // Sends nothing while the entity has no owner document. The update lists only this
            // entity's Id.
            OwnerCadDoc?.DocModifyNotification(this, new DocUpdateArgs(ownerId, new List<int> { Id }, docUpdateType));
        }

        public ICadDocument OwnerCadDoc
        {
            get => ownerCadDoc;
            // Setting a new owner notifies that owner. Setting null sends nothing, because
            // NotifyObservers then finds no owner.
            set
            {
                ownerCadDoc = value;
                NotifyObservers(null, DocUpdateType.Unspecified);
            }
        }

        /// <summary>
        /// Changes the owner without the notification that the OwnerCadDoc setter sends.
        /// </summary>
        public void SetOwnerCadDocNoUpdate(ICadDocument cadDoc)
        {
            ownerCadDoc = cadDoc;
        }

        public int ActionId { get; set; }

        public bool IsNew { get; set; }

        public RefreshStatus RefreshStatusCode { get; set; }

        public string RefreshStatusMsg { get; set; }

        /// <summary>
        /// The product of the owner document, or null while the entity has no owner.
        /// </summary>
        protected ICadProduct OwnerProduct => OwnerCadDoc?.GetProduct();

        #endregion ICadEntity

        #region ICadVariant

        public int ActiveVariantKey { get; set; }

        public void ResetActiveVariantKey()
        {
            ActiveVariantKey = 0;
        }

        public int NumberOfVariants { get; set; }

        #endregion ICadVariant

        #region IFingerprintable

        public int PrimaryId => Id;

        public abstract ICoreFingerprint Fingerprint { get; }

        public ICoreFingerprint CgxFingerprint => Fingerprint;

        /// <summary>
        /// Fingerprint changes are not reported by this document, so there is nothing to excuse.
        /// </summary>
        public void ExcuseFingerprintModification()
        {
        }

        #endregion IFingerprintable

        #region Imported attributes

        public void AddImportedAttributeValue(string attributeName, object attributeValue)
        {
            AddImportedAttributeValue(attributeName, attributeValue, ActionId);
        }

        /// <summary>
        /// The name becomes an imported-kind id. A repeated import overwrites the stored value and
        /// action id, but the id appears in pendingImports only once and keeps its first position.
        /// </summary>
        public void AddImportedAttributeValue(string attributeName, object attributeValue, int creatingActionId)
        {
            var attributeId = DynamicAttributeId.CreateImportedId(attributeName);
            importedValues[attributeId] = new ImportedValue(attributeValue, creatingActionId);
            if (!pendingImports.Contains(attributeId))
                pendingImports.Add(attributeId);
        }

        /// <summary>
        /// Registers the attribute types of the values imported by the action on this entity's
        /// object type, so the values can be read through GetAttributeValue. Without force only the
        /// values added since the last call are registered; with force every value of the action
        /// is registered again. Suppressed names are dropped.
        /// </summary>
        public void FinishAttributeImport(int creatingActionId, IList<string> suppressedAttributes, bool force)
        {
            // Example: pending a (action 5) and b (action 7), called with action 5. Without force
            // only a is chosen and b stays pending. With force every stored value of action 5 is
            // chosen, including ones registered earlier. Both selections are copied with ToList
            // because the loop below changes pendingImports and importedValues, which would break
            // a live enumeration.
            var candidates = force
                ? importedValues.Where(kvp => kvp.Value.ActionId == creatingActionId).Select(kvp => kvp.Key).ToList()
                : pendingImports.Where(id => importedValues.TryGetValue(id, out var value) && value.ActionId == creatingActionId).ToList();

            foreach (var attributeId in candidates)
            {
                // The id leaves the pending list whether it is then registered or suppressed, so a
                // later call without force does not see it again.
                pendingImports.Remove(attributeId);
                if (suppressedAttributes != null && suppressedAttributes.Contains(attributeId.Name))
                {
                    // A suppressed value is dropped altogether, not just left unregistered, so
                    // GetImportedAttributeIds no longer returns it.
                    importedValues.Remove(attributeId);
                    continue;
                }

                object value = importedValues[attributeId].Value;
                // The registered type is the runtime type of the stored value; a null value is
                // registered as a string attribute.
                ImportedDataConnector.Instance.RegisterImportedAttribute(ObjectType, attributeId, value?.GetType() ?? typeof(string), creatingActionId);
            }
        }

        public int ImportedAttributeCount => importedValues.Count;

        public IEnumerable<DynamicAttributeId> GetImportedAttributeIds()
        {
            // Returns a copy of the keys, so callers may remove attributes while looping over the
            // result.
            return importedValues.Keys.ToList();
        }

        public IEnumerable<DynamicAttributeId> GetImportedAttributeIdsWithActionId(int searchActionId)
        {
            return importedValues.Where(kvp => kvp.Value.ActionId == searchActionId).Select(kvp => kvp.Key).ToList();
        }

        public object GetImportedAttributeValue(DynamicAttributeId attributeId)
        {
            // Null both for an id that was never imported and for a stored null value.
            return importedValues.TryGetValue(attributeId, out var value) ? value.Value : null;
        }

        /// <summary>
        /// Stores a value for an attribute type that is already registered; used by
        /// ImportedDataConnector when such an attribute is set or reverted.
        /// </summary>
        internal void StoreImportedAttributeValue(DynamicAttributeId attributeId, object value, int actionId)
        {
            importedValues[attributeId] = new ImportedValue(value, actionId);
        }

        internal int GetImportedAttributeActionId(DynamicAttributeId attributeId)
        {
            // Falls back to the entity's own ActionId when the attribute was never imported;
            // CopyImportedAttributesFromComponent relies on this.
            return importedValues.TryGetValue(attributeId, out var value) ? value.ActionId : ActionId;
        }

        /// <summary>
        /// Gives another entity this entity's imported values, registered or not.
        /// </summary>
        internal void CopyImportedAttributesTo(CadDocEntity target)
        {
            // Values for the same ids on the target are overwritten, and the target's other values
            // stay. Only ids still pending here are added to the target's pending list, after the
            // ones it already has.
            foreach (var imported in importedValues)
                target.importedValues[imported.Key] = imported.Value;
            foreach (var attributeId in pendingImports.Where(id => !target.pendingImports.Contains(id)))
                target.pendingImports.Add(attributeId);
        }

        public void ClearImportedAttributes()
        {
            importedValues.Clear();
            pendingImports.Clear();
        }

        /// <summary>
        /// Drops imported values that are null or empty text. With the flag set, control
        /// characters are removed from the remaining text values.
        /// </summary>
        public void ClearUndesiredImportedAttributes(bool cleanControlCharactersFromAttributes)
        {
            // The keys are copied first because the loop removes and replaces entries in
            // importedValues.
            foreach (var attributeId in importedValues.Keys.ToList())
            {
                var imported = importedValues[attributeId];
                // Only null and zero-length text count as empty; text made of whitespace and
                // non-text values are kept.
                if (imported.Value == null || (imported.Value is string text && text.Length == 0))
                {
                    RemoveImportedAttribute(attributeId);
                }
                else if (cleanControlCharactersFromAttributes && imported.Value is string value)
                {
                    // The cleaned text keeps the action id of the value it replaces.
                    importedValues[attributeId] = new ImportedValue(RemoveTypesettingCharactersFromString(value), imported.ActionId);
                }
            }
        }

        /// <summary>
        /// Removes control characters other than tab, carriage return and line feed.
        /// </summary>
        public string RemoveTypesettingCharactersFromString(string value)
        {
            if (value == null)
                return null;

            var builder = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (!char.IsControl(c) || c == '\t' || c == '\r' || c == '\n')
                    builder.Append(c);
            }
            return builder.ToString();
        }

        public bool RemoveImportedAttribute(DynamicAttributeId attributeId)
        {
            // Also clears the pending entry, so FinishAttributeImport cannot later look up a value
            // that is gone. The return value reports only whether a value was removed.
            pendingImports.Remove(attributeId);
            return importedValues.Remove(attributeId);
        }

        public void RemoveImportedAttributesWithActionId(int actionId)
        {
            // GetImportedAttributeIdsWithActionId returns a list, so removing attributes inside
            // the loop is allowed.
            foreach (var attributeId in GetImportedAttributeIdsWithActionId(actionId))
                RemoveImportedAttribute(attributeId);
        }

        #endregion Imported attributes

        #region Offline attributes

        public bool OfflineAttributesHaveBeenLoaded { get; private set; }

        /// <summary>
        /// The offline value stored for the attribute, or null.
        /// </summary>
        public object GetOfflineAttributeValue(DynamicAttributeId attributeId)
        {
            return offlineValues.TryGetValue(attributeId, out var value) ? value : null;
        }

        internal void RemoveOfflineAttributeValue(DynamicAttributeId attributeId)
        {
            offlineValues.Remove(attributeId);
        }

        public void ProcessOfflineAttributeValues(IEnumerable<OfflineAttributeValue> buffer)
        {
            foreach (var offlineValue in buffer)
            {
                // Entries apply in buffer order, so a later entry for the same id overrides an
                // earlier one, and a suppressed entry deletes any stored value. The loaded flag is
                // set even when the buffer is empty.
                if (offlineValue.Suppressed)
                    offlineValues.Remove(offlineValue.AttributeId);
                else
                    offlineValues[offlineValue.AttributeId] = offlineValue.AttributeValue;
            }
            OfflineAttributesHaveBeenLoaded = true;
        }

        public void ReadOfflineAttributeValues(XmlReader reader, AttributeIdAndType[] attributeIds)
        {
            // Only the value is kept; the action id read with it is dropped.
            foreach (var value in ReadAttributeValues(reader, attributeIds))
                offlineValues[value.Key] = value.Value.Value;
            OfflineAttributesHaveBeenLoaded = true;
        }

        public void WriteOfflineAttributeValues(XmlWriter writer, Dictionary<DynamicAttributeId, int> idToIndexMap)
        {
            // Each offline value is wrapped with action id -1 to fit the shared value format.
            WriteAttributeValues(writer, "OfflineAttributes", offlineValues.Select(kvp => new KeyValuePair<DynamicAttributeId, ImportedValue>(kvp.Key, new ImportedValue(kvp.Value, -1))), idToIndexMap);
        }

        public void ReadOriginalAttributeValues(XmlReader reader, AttributeIdAndType[] attributeIds)
        {
            // The values go to the dynamic wrapper as original values, not into importedValues.
            foreach (var value in ReadAttributeValues(reader, attributeIds))
                Dynamic.SetOriginalValue(value.Key, value.Value.Value);
        }

        public void WriteOriginalAttributeValues(XmlWriter writer, Dictionary<DynamicAttributeId, int> idToIndexMap)
        {
            WriteAttributeValues(writer, "OriginalAttributes", Dynamic.GetOriginalAttributeValues().Select(kvp => new KeyValuePair<DynamicAttributeId, ImportedValue>(kvp.Key, new ImportedValue(kvp.Value, -1))), idToIndexMap);
        }

        #endregion Offline attributes

        #region Xml

        /// <summary>
        /// Reads the element written by WriteXml: id, name and action id, then the imported values.
        /// </summary>
        public virtual void ReadXml(XmlReader reader, Version documentVersion, IFingerprintCatalog fingerprintCatalog, AttributeIdAndType[] attributeIds)
        {
            // Numbers are parsed in the invariant culture to match WriteXml, and a missing Id or
            // ActionId attribute makes int.Parse throw. This method does not read the Fingerprint
            // attribute back.
            Id = int.Parse(reader.GetAttribute("Id"), CultureInfo.InvariantCulture);
            Name = reader.GetAttribute("Name");
            ActionId = int.Parse(reader.GetAttribute("ActionId"), CultureInfo.InvariantCulture);
            // A self-closing element has no children, and reading further would move into the next
            // sibling.
            if (reader.IsEmptyElement)
                return;

            int depth = reader.Depth;
            // Scans until the end tag at this element's depth and passes over nested elements
            // other than ImportedAttributes. ReadAttributeValues leaves the reader on the
            // ImportedAttributes end tag, and the next Read moves past it.
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "ImportedAttributes")
                {
                    // The values read overwrite any already held, keep the action ids stored with
                    // them, and are not added to pendingImports.
                    foreach (var value in ReadAttributeValues(reader, attributeIds))
                        importedValues[value.Key] = value.Value;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer, IFingerprintCatalog fingerprintCatalog, Dictionary<DynamicAttributeId, int> idToIndexMap)
        {
            // The element name is the runtime class name, so each subclass writes its own tag.
            writer.WriteStartElement(GetType().Name);
            writer.WriteAttributeString("Id", Id.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Name", Name ?? string.Empty);
            writer.WriteAttributeString("ActionId", ActionId.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Fingerprint", Fingerprint.ToString(fingerprintCatalog));
            WriteAttributeValues(writer, "ImportedAttributes", importedValues, idToIndexMap);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one child element per value whose id is in the map; the index attribute points
        /// into the attribute id table the reader receives.
        /// </summary>
        private static void WriteAttributeValues(XmlWriter writer, string elementName, IEnumerable<KeyValuePair<DynamicAttributeId, ImportedValue>> values, Dictionary<DynamicAttributeId, int> idToIndexMap)
        {
            writer.WriteStartElement(elementName);
            foreach (var value in values)
            {
                // Values whose id is not in the map are left out without notice, so the map
                // decides which attributes reach the file.
                if (!idToIndexMap.TryGetValue(value.Key, out int index))
                    continue;

                writer.WriteStartElement("Value");
                writer.WriteAttributeString("Index", index.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("ActionId", value.Value.ActionId.ToString(CultureInfo.InvariantCulture));
                // A null is marked with IsNull="true" instead of a written value, and the reader
                // passes that flag to ConvertValueFromXml.
                if (AttributeXmlHelpers.IsNull(value.Value.Value))
                    writer.WriteAttributeString("IsNull", "true");
                else
                    AttributeXmlHelpers.ConvertValueToXmlAndWriteString(writer, value.Value.Value.GetType(), value.Value.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the children of the element the reader stands on, leaving it on the end tag.
        /// </summary>
        private static List<KeyValuePair<DynamicAttributeId, ImportedValue>> ReadAttributeValues(XmlReader reader, AttributeIdAndType[] attributeIds)
        {
            var values = new List<KeyValuePair<DynamicAttributeId, ImportedValue>>();
            // An empty element has no end tag to look for, so the method returns at once with no
            // values.
            if (reader.IsEmptyElement)
                return values;

            int depth = reader.Depth;
            // Steps into the children. The loop ends on the end tag at the starting depth or at
            // the end of the input.
            reader.Read();
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) && !reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Value")
                {
                    // The Index attribute picks the attribute id and data type from the table
                    // passed in; an index outside the table throws.
                    var attribute = attributeIds[int.Parse(reader.GetAttribute("Index"), CultureInfo.InvariantCulture)];
                    int actionId = int.Parse(reader.GetAttribute("ActionId"), CultureInfo.InvariantCulture);
                    bool isNull = reader.GetAttribute("IsNull") == "true";
                    object value = AttributeXmlHelpers.ConvertValueFromXml(reader, attribute.DataType, isNull);
                    values.Add(new KeyValuePair<DynamicAttributeId, ImportedValue>(attribute.Id, new ImportedValue(value, actionId)));
                }
                else
                {
                    // Other nodes are stepped over here, but a Value element is not. Moving past a
                    // Value element depends on ConvertValueFromXml advancing the reader.
                    reader.Read();
                }
            }
            return values;
        }

        #endregion Xml

        #region IDynamicObject

        /// <summary>
        /// Combines the object type's id with the entity's Id.
        /// </summary>
        public DynamicObjectId UniqueId => new DynamicObjectId(ObjectType.Id, Id);

        public abstract IDynamicObjectType ObjectType { get; }

        /// <summary>
        /// Wrapper doing the attribute work; rebuilt when the standard types were replaced.
        /// </summary>
        private DynamicObject Dynamic
        {
            get
            {
                // The field is null after construction, and after deserialization because it is
                // not serialized. It is also rebuilt when ObjectType now returns a different
                // instance from the one the wrapper was made with.
                if (dynamicObject == null || dynamicObject.ObjectType != ObjectType)
                    dynamicObject = new DynamicObject(ObjectType, this);
                return dynamicObject;
            }
        }

        public object GetAttributeValue(DynamicAttributeId attributeId) => Dynamic.GetAttributeValue(attributeId);

        public string GetAttributeValueAsText(DynamicAttributeId attributeId) => Dynamic.GetAttributeValueAsText(attributeId);

        public void SetAttributeValue(DynamicAttributeId attributeId, object value, int setterActionId) => Dynamic.SetAttributeValue(attributeId, value, setterActionId);

        public void RevertAttributeValue(DynamicAttributeId attributeId) => Dynamic.RevertAttributeValue(attributeId);

        public bool HasAttribute(DynamicAttributeId attributeId) => Dynamic.HasAttribute(attributeId);

        public DynamicValidationResult ValidateValue(DynamicAttributeId attributeId, object value) => Dynamic.ValidateValue(attributeId, value);

        public object GetOriginalAttributeValue(DynamicAttributeId attributeId) => Dynamic.GetOriginalAttributeValue(attributeId);

        public bool HasValueBeenSet(DynamicAttributeId attributeId) => Dynamic.HasValueBeenSet(attributeId);

        public bool HasValueBeenSetByAction(DynamicAttributeId attributeId, HashSet<int> actionIds) => Dynamic.HasValueBeenSetByAction(attributeId, actionIds);

        public string GetOriginalAttributeValueAsText(DynamicAttributeId attributeId) => Dynamic.GetOriginalAttributeValueAsText(attributeId);

        public void PreserveAttributeValues(DynamicAttributeId[] idsToPreserve) => Dynamic.PreserveAttributeValues(idsToPreserve);

        public void SetOriginalValue(DynamicAttributeId attributeId, object value) => Dynamic.SetOriginalValue(attributeId, value);

        public void DeleteAttribute(DynamicAttributeId attributeId) => Dynamic.DeleteAttribute(attributeId);

        public void DeleteAllAttributes() => Dynamic.DeleteAllAttributes();

        public void UndeleteAttribute(DynamicAttributeId attributeId) => Dynamic.UndeleteAttribute(attributeId);

        public bool UndeleteAllAttributes() => Dynamic.UndeleteAllAttributes();

        public bool IsAttributeDeleted(DynamicAttributeId attributeId) => Dynamic.IsAttributeDeleted(attributeId);

        public IEnumerable<DynamicAttributeId> DeletedAttributeIds => Dynamic.DeletedAttributeIds;

        public IEnumerable<IDynamicAttributeType> AttributesNotDeleted => Dynamic.AttributesNotDeleted;

        /// <summary>
        /// An entity is not a collection of other dynamic objects.
        /// </summary>
        public virtual HashSet<DynamicObjectId> GetObjectCollectionIds(DynamicObjectTypeId objectTypeId)
        {
            // Returns a new empty set on every call, whatever type id is asked for.
            return new HashSet<DynamicObjectId>();
        }

        #endregion IDynamicObject

        public override string ToString()
        {
            // Id 12 with Name "bolt" gives the entity type followed by " 12 'bolt'"; a null Name
            // shows as ''.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} '{2}'", TypeOfEntity, Id, Name);
        }

        /// <summary>
        /// A struct, so it is stored and copied by value, while copies share the same Value object,
        /// as CopyImportedAttributesTo does.
        /// </summary>
        [Serializable]
        private struct ImportedValue
        {
            public ImportedValue(object value, int actionId)
            {
                Value = value;
                ActionId = actionId;
            }

            public object Value { get; }

            public int ActionId { get; }
        }
    }
}
