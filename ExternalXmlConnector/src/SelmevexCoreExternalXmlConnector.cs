/*
 * Exposes values read from an XML file as attributes on the workspace and on component objects.
 * InitializeSupportedAttributes loads the file and clears the registered attributes and both value
 * maps. SelmevexXmlDataReader then feeds each value through a callback into AddAttribute, which
 * registers the attribute, reusing ids from earlier project records, and stores the value.
 * GetAttributeValue later answers lookups: workspace values are read directly, and component
 * values are found through the text of the object's key attribute. If the file is missing or fails
 * to load, the connector goes offline and re-registers the stored project attributes with getters
 * that return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.AttributeDataConnectors
{
    public class SelmevexCoreExternalXmlConnector : AttributeDataConnector
    {
        public SelmevexCoreExternalXmlConnector(AttributeDataConnectorModel dataModel)
            : base(KnownDataConnectorIds.ExternalXml, dataModel) { }

        public override Boolean MultipleInstancesAllowed { get { return true; } }

        public override String DisplayName
        {
            get
            {
                // Example: a path of data/parts.xml gives "XML (parts.xml)", and an empty path
                // gives "XML File".
                if (String.IsNullOrEmpty(Prefs.Filename))
                    return SimpleDisplayName;
                else
                    return String.Format(CultureInfo.InvariantCulture, "XML ({0})", Path.GetFileName(Prefs.Filename));
            }
        }

        public override String SimpleDisplayName { get { return "XML File"; } }

        private ExternalXmlConnectorPreferences Prefs
        {
            // The cast holds because CreatePreferences supplies an
            // ExternalXmlConnectorPreferences.
            get { return (ExternalXmlConnectorPreferences)base.Preferences; }
        }

        protected override ICoreApplicationSettings CreatePreferences()
        {
            return new ExternalXmlConnectorPreferences();
        }

        /// <summary>
        /// keyAttributeValue is null for workspace values and holds the component's key text
        /// otherwise.
        /// </summary>
        private void AddAttribute(Dictionary<String, AttributeSettingsRecord> existingAttributeMap, IDynamicObjectType objectType, String keyAttributeValue,
                                    Object value, Type dataType, String attributeName)
        {
            AttributeSettingsRecord displayRecord;
            // A prior record with the same name lends its id, so an attribute keeps the same id
            // across loads of the file.
            existingAttributeMap.TryGetValue(attributeName, out displayRecord);

            DynamicAttributeId attributeId = DynamicAttributeId.InvalidId;
            if (displayRecord != null)
                attributeId = displayRecord.AttributeId;

            // Matches attributes registered earlier in the current load, because the registry is
            // cleared before reading.
            IDynamicAttributeInfo attributeInfo = this.SupportedAttributes.FirstOrDefault(i => i.AttributeType.DisplayName == attributeName);
            if (attributeInfo == null)
            {
                if (attributeId == DynamicAttributeId.InvalidId)
                    attributeId = new DynamicAttributeId(Guid.NewGuid(), attributeName);

                DynamicAttributeType attributeType = CreateAttributeType(dataType, attributeId);

                var objectTypes = new CoreDynamicObjectTypeCollection();
                objectTypes.Add(objectType);

                base.AddSupportedAttribute(new AttributeWiring(attributeType, objectTypes) { GetValueDelegate = GetAttributeValue });
            }
            else
            {
                // A name seen before keeps the id it was registered under.
                attributeId = attributeInfo.AttributeType.Id;

                // Any exception thrown here is caught in InitializeSupportedAttributes, which
                // switches the connector to offline.
                if (attributeInfo.AttributeType.DataType != dataType)
                    throw new ApplicationException(String.Concat("Datatype mismatch for attribute '", attributeName, "' and key value '", keyAttributeValue, "'. Existing datatype:  '",
                                            attributeInfo.AttributeType.DataType.Name, "', new datatype:  '", dataType.Name, "'"));

                // Component attributes repeat once per key value, so an already applicable
                // component type is accepted, while a second workspace value with the same name is
                // refused.
                if (!attributeInfo.ApplicableObjectTypes.CanApplyToObjectType(objectType))
                    attributeInfo.ApplicableObjectTypes.Add(objectType);
                else if (objectType == StandardDynamicObjectTypes.WorkspaceType)
                    throw new ApplicationException("Cannot add attribute '" + attributeName + "' because another attribute with the same name has already been added.");
            }

            if (objectType == StandardDynamicObjectTypes.WorkspaceType)
                workspaceAttributes[attributeId] = value;
            else
            {
                // Example: values Size and Material for key "P-101" end up in keyValueMap["P-101"]
                // as {SizeId: size, MaterialId: material}, and the inner map is created on first
                // use.
                Dictionary<DynamicAttributeId, Object> attributeOverrides;
                keyValueMap.TryGetValue(keyAttributeValue, out attributeOverrides);
                if (attributeOverrides == null)
                {
                    attributeOverrides = new Dictionary<DynamicAttributeId, Object>();
                    keyValueMap.Add(keyAttributeValue, attributeOverrides);
                }
                attributeOverrides[attributeId] = value;
            }
        }

        /// <summary>
        /// Offline fallback that keeps the project's attributes known while no data is available;
        /// records with no data type are skipped.
        /// </summary>
        private void AddSupportedAttributesFromProjectData(IEnumerable<AttributeSettingsRecord> records)
        {
            this.ClearSupportedAttributes();

            foreach (var record in records)
            {
                var dataType = record.DataType;
                if (dataType == null)
                    continue;

                var objectTypes = new CoreDynamicObjectTypeCollection();
                // Each tuple contributes one object type id to the attribute's applicable types.
                foreach (var ids in record.ToTuples())
                    objectTypes.Add(StandardDynamicObjectTypes.TypeById(ids.ObjectTypeId));

                base.AddSupportedAttribute(new AttributeWiring(CreateAttributeType(dataType, record.AttributeId), objectTypes)
                                                { GetValueDelegate = (nativeanddynamicobjectcontext, attributeid) => { return null; } });
            }
        }

        private DynamicAttributeType CreateAttributeType(Type dataType, DynamicAttributeId attributeId)
        {
            // DataTable attributes get an empty table as the default and a table widget,
            // SimpleTree attributes get a tree widget, and all other types get neither.
            if (dataType == typeof(DataTable))
                return new DynamicAttributeType(this, attributeId, attributeId.Name, typeof(DataTable), AttributeOfflineRequirement.Optional,
                                                0, new DataTable(), new UiWidgetInfo(CommonUiWidget.DataTableView));
            else if (dataType == typeof(SimpleTree))
                return new DynamicAttributeType(this, attributeId, attributeId.Name, typeof(SimpleTree), AttributeOfflineRequirement.Optional,
                                                0, null, new UiWidgetInfo(CommonUiWidget.SimpleTreeView));
            else
                return new DynamicAttributeType(this, attributeId, attributeId.Name, dataType, AttributeOfflineRequirement.Optional, 0, null);
        }

        public override void InitializeSupportedAttributes(IList<AttributeSettingsRecord> existingAttributeRecords, ICommandOutputArgs outputArgs)
        {
            var filename = this.Prefs.Filename;
            // With no path set, nothing is changed and no error is reported.
            if (String.IsNullOrEmpty(filename))    //..  This means the filename hasn't been set yet.
                return;

            // Going online before the try lets every failure below switch back to offline with a
            // message.
            this.GoOnline();
            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    outputArgs.ErrorMessage = String.Format(CultureInfo.CurrentUICulture, "XML file '{0}' does not exist.", filename);
                    this.GoOffline(Int64.MaxValue, outputArgs.ErrorMessage);

                    AddSupportedAttributesFromProjectData(existingAttributeRecords);
                    return;
                }

                // XDocument.Load throws on unreadable or malformed XML, which leads to the catch.
                var xDoc = XDocument.Load(filename);

                // Clearing first keeps a reload from mixing stale attributes or values with the
                // new file's content.
                this.ClearSupportedAttributes();
                keyValueMap.Clear();
                workspaceAttributes.Clear();

                // Two existing records with the same name make ToDictionary throw, which also ends
                // in the catch.
                var existingAttributeMap = existingAttributeRecords.ToDictionary(r => r.AttributeId.Name);

                SelmevexXmlDataReader.ReadXml(xDoc, 
                                            (value, dataType, attributeName) =>
                                            {
                                                AddAttribute(existingAttributeMap, StandardDynamicObjectTypes.WorkspaceType, null, value, dataType, attributeName);
                                            },
                                            (value, dataType, attributeName, componentKeyAttributeName, keyAttributeValue) =>
                                            {
                                                // Each component value sets the key attribute name,
                                                // so the last one read decides it.
                                                this.keyAttributeName = componentKeyAttributeName;
                                                AddAttribute(existingAttributeMap, StandardDynamicObjectTypes.ComponentType, keyAttributeValue, value, dataType, attributeName);
                                            } 
            );
            }
            catch (Exception ex)
            {
                outputArgs.ErrorMessage = String.Format(CultureInfo.CurrentUICulture, "Unable to load XML file '{0}'. {1}", filename, ex.Message);
                this.GoOffline(Int64.MaxValue, outputArgs.ErrorMessage);
                // AddSupportedAttributesFromProjectData clears first, so any attributes
                // half-registered before the failure are dropped.
                AddSupportedAttributesFromProjectData(existingAttributeRecords);
            }
        }

        public override String GetPrimaryFilePreferenceKey()
        {
            return ExternalXmlConnectorPreferences.PrimaryFileKey;
        }


        /// <summary>
        /// Display name of the component attribute whose text selects an entry in keyValueMap.
        /// </summary>
        private String keyAttributeName;
        /// <summary>
        /// Maps a component key text to that component's attribute ids and values.
        /// </summary>
        private readonly Dictionary<String, Dictionary<DynamicAttributeId, Object>> keyValueMap = new Dictionary<string, Dictionary<DynamicAttributeId, object>>(1000);
        /// <summary>
        /// Caches the last matched key attribute type without keeping it alive.
        /// </summary>
        private readonly WeakReference mappedAttributeReference = new WeakReference(null);
        private readonly Dictionary<DynamicAttributeId, Object> workspaceAttributes = new Dictionary<DynamicAttributeId, Object>(100);

        /// <summary>
        /// Getter wired to every attribute registered from the file; returns null when no value is
        /// found.
        /// </summary>
        private Object GetAttributeValue(IDynamicObject nativeanddynamicobjectcontext, DynamicAttributeId attributeid)
        {
            Object value = null;
            if (nativeanddynamicobjectcontext.ObjectType == StandardDynamicObjectTypes.WorkspaceType)
            {
                workspaceAttributes.TryGetValue(attributeid, out value);
                return value;
            }

            IDynamicAttributeType mappedAttribute = mappedAttributeReference.IsAlive ? (IDynamicAttributeType)mappedAttributeReference.Target : null;

            // A cached attribute from another object type is dropped when this object's type lacks
            // it.
            if (mappedAttribute != null && nativeanddynamicobjectcontext.ObjectType.GetAttribute(mappedAttribute.Id) == null)
                mappedAttribute = null;

            if (mappedAttribute == null)
                mappedAttribute = nativeanddynamicobjectcontext.ObjectType.Attributes.FirstOrDefault(a => a.DisplayName == this.keyAttributeName);

            // The result is cached even when it is null, so the next call searches again.
            mappedAttributeReference.Target = mappedAttribute;

            if (mappedAttribute != null)
            {
                // Key comparison uses the object's text form of the key attribute, matched exactly
                // against the key strings from the XML.
                String keyValue = nativeanddynamicobjectcontext.GetAttributeValueAsText(mappedAttribute.Id);

                Dictionary<DynamicAttributeId, Object> map = null;
                if (keyValue != null)
                    keyValueMap.TryGetValue(keyValue, out map);
                // Objects without a key value or whose key value has no entry, or whose type lacks
                // the key attribute, yield null.
                map?.TryGetValue(attributeid, out value);
            }

            return value;
        }
    }
}
