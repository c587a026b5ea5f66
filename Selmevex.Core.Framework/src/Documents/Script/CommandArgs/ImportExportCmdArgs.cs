/*
 * Describes one import or export action: the file name, an optional chosen format, the format
 * options inherited from the options base, and a list of suppressed attributes. Clone and
 * Preprocess extend the base versions: Clone gives the copy its own suppressed-attribute list, and
 * Preprocess also rewrites the file name. AcceptVisitor lets a recipe visitor see the file name
 * and each option value and replace them through setter callbacks. Reading takes formatId and
 * filename from attributes, handles SuppressedAttribute children here and leaves Option children
 * to the base. Writing puts the attributes first, then the options, then the suppressed
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// One import or one export action: the file, the format chosen for it (if any), the format's
    /// options by preference key, and the attributes to suppress.
    /// In a recipe: Action formatId="guid (name)" filename="..." with Option key="..." type="..."
    /// value="..." and SuppressedAttribute objectTypeId="guid (name)" name="..." children.
    /// </summary>
    [Serializable]
    public class ImportExportCmdArgs : CadCommandArgsWithOptions, IImportExportCmdArgs
    {
        private List<SuppressedAttributeRecipeInfo> suppressedAttributes = new List<SuppressedAttributeRecipeInfo>();

        public ImportExportCmdArgs(string commandName) : base(commandName)
        {
            // InvalidId means no format was chosen; in that case no formatId attribute is written.
            SpecifiedFormatId = FormatId.InvalidId;
        }

        public FormatId SpecifiedFormatId { get; set; }

        public string Filename { get; set; }

        /// <summary>
        /// A null Filename counts as empty, so the description then ends with the action name and a
        /// space.
        /// </summary>
        public string Description => CadCommandNames.GetUserFriendlyActionNameFromCommandName(CommandName) + " " + Path.GetFileName(Filename ?? "");

        public override ICommandArgs Clone()
        {
            var clone = (ImportExportCmdArgs)base.Clone();
            // A new list, so adding to or clearing the copy's suppressed attributes leaves this
            // instance alone.
            clone.suppressedAttributes = new List<SuppressedAttributeRecipeInfo>(suppressedAttributes);
            return clone;
        }

        public override ICommandArgs Preprocess(IDictionary<string, string> preprocessorVariables)
        {
            var clone = (ImportExportCmdArgs)base.Preprocess(preprocessorVariables);
            // The file name goes through the same kind of preprocessor as the string options; null
            // stays null.
            clone.Filename = Filename == null ? null : new ScriptPreprocessor(preprocessorVariables).Process(Filename);
            return clone;
        }

        #region Suppressed attributes

        public IEnumerable<SuppressedAttributeRecipeInfo> SuppressedAttributes => suppressedAttributes;

        public void ClearSuppressedAttributes()
        {
            suppressedAttributes.Clear();
        }

        public void AddSuppressedAttribute(SuppressedAttributeRecipeInfo suppressedAttribute)
        {
            // Contains uses the entry type's equality, so adding an equal entry again has no
            // effect.
            if (!suppressedAttributes.Contains(suppressedAttribute))
                suppressedAttributes.Add(suppressedAttribute);
        }

        public IList<string> GetSuppressedAttributes(DynamicObjectTypeId objectTypeId)
        {
            // Attribute names for one object type, in the order they were added; the list is empty
            // when there are none.
            return suppressedAttributes.Where(s => s.ObjectTypeID == objectTypeId).Select(s => s.AttributeName).ToList();
        }

        #endregion

        /// <summary>
        /// Shows the visitor the file and then every option: a string array as an array
        /// preference, any other value as a simple preference of its own type. Each visit can
        /// replace the value.
        /// </summary>
        public override void AcceptVisitor(IRecipeVisitor visitor)
        {
            // The callback assigns Filename directly, so a visitor's change takes effect on this
            // instance.
            visitor.VisitImportExportAction(ActionInfo, SpecifiedFormatId, Filename, newFilename => Filename = newFilename);

            // VisitSimpleOption is generic and private, so it is found with NonPublic | Instance
            // and closed over each value's runtime type below.
            MethodInfo visitOption = typeof(ImportExportCmdArgs).GetMethod(nameof(VisitSimpleOption), BindingFlags.NonPublic | BindingFlags.Instance);
            // The keys are snapshotted because the callbacks can assign options[key] while the
            // loop runs.
            foreach (string key in options.Keys.ToList())
            {
                object value = options[key];
                var preferenceKey = new PreferenceKeyAttribute(key);
                // A string array's new items are copied into a fresh array, so the option keeps
                // the string[] type that writing checks for. Null values get no visit.
                if (value is string[] items)
                    visitor.VisitArrayPreference(ActionInfo, SpecifiedFormatId, preferenceKey, items, newItems => options[key] = newItems.ToArray());
                else if (value != null)
                    visitOption.MakeGenericMethod(value.GetType()).Invoke(this, new[] { visitor, preferenceKey, value });
            }
        }

        /// <summary>
        /// Visits one option with its own type as the preference type.
        /// </summary>
        private void VisitSimpleOption<T>(IRecipeVisitor visitor, PreferenceKeyAttribute preferenceKey, T value)
        {
            // The callback stores the new value under the same key the option came from.
            visitor.VisitSimplePreference(ActionInfo, SpecifiedFormatId, preferenceKey, value, newValue => options[preferenceKey.Key] = newValue);
        }

        #region Xml

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string formatId = reader.GetAttribute("formatId");
            // A missing or empty attribute means no format.
            SpecifiedFormatId = string.IsNullOrEmpty(formatId) ? FormatId.InvalidId : new FormatId(formatId);
            // Null when the attribute is absent, and then filename is also left out when the
            // action is written.
            Filename = reader.GetAttribute("filename");
        }

        protected override bool ReadXmlElement(XmlReader reader, Version scriptVersion, IFingerprintCatalog fingerprintCatalog)
        {
            switch (reader.LocalName)
            {
                case "SuppressedAttribute":
                    // Both attributes are taken as given; an entry equal to one already held is
                    // dropped by AddSuppressedAttribute.
                    AddSuppressedAttribute(new SuppressedAttributeRecipeInfo(
                        new DynamicObjectTypeId(reader.GetAttribute("objectTypeId")), reader.GetAttribute("name")));
                    // Skip moves past the element, so the caller finds the next sibling.
                    reader.Skip();
                    return true;
                default:
                    // Option children go to the options base, which returns false for anything it
                    // does not know.
                    return base.ReadXmlElement(reader, scriptVersion, fingerprintCatalog);
            }
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (SpecifiedFormatId != FormatId.InvalidId)
                writer.WriteAttributeString("formatId", SpecifiedFormatId.ToString());
            if (Filename != null)
                writer.WriteAttributeString("filename", Filename);

            // Attributes must come before child elements, so the base's Option elements are
            // written only after formatId and filename.
            base.WriteXmlContent(writer, fingerprintCatalog);
            foreach (var suppressed in suppressedAttributes)
            {
                writer.WriteStartElement("SuppressedAttribute");
                writer.WriteAttributeString("objectTypeId", suppressed.ObjectTypeID.ToString());
                writer.WriteAttributeString("name", suppressed.AttributeName);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
