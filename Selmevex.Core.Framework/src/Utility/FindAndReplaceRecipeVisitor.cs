namespace Selmevex.Core.Framework.Utility
{
    using Selmevex.Core.Framework.CommandSets;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Preferences;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    ///     The find and replace recipe visitor.
    /// </summary>
    public class FindAndReplaceRecipeVisitor : IRecipeVisitor
    {
        #region Fields
        /// <summary>
        ///     The find and replace items.
        /// </summary>
        private readonly List<FindAndReplaceItem> findAndReplaceItems = new List<FindAndReplaceItem>();

        /// <summary>
        ///     Action sequence number tracker
        /// </summary>
        private readonly ActionSequenceNumberTracker actionSequenceNumberTracker = new ActionSequenceNumberTracker();

        /// <summary>
        ///     Preference key for files
        /// </summary>
        public static readonly PreferenceKeyAttribute FileKey = new PreferenceKeyAttribute("File");

        /// <summary>
        ///     Preference key for lists of files
        /// </summary>
        public static readonly PreferenceKeyAttribute FileItemKey = new PreferenceKeyAttribute("File Item");

        /// <summary>
        ///     Preference key for lists of general items
        /// </summary>
        public static readonly PreferenceKeyAttribute ItemKey = new PreferenceKeyAttribute("Item");

        /// <summary>
        /// The legacy filename key.
        /// </summary>
        private const string LegacyFilenameKey = "Filename";
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The visit import export action.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <param name="specifiedFormatId">
        /// The specified format id.
        /// </param>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <param name="updateFilenameFunc">
        /// The update filename func.
        /// </param>
        public void VisitImportExportAction(
            ActionInfo actionInfo, FormatId specifiedFormatId, string filename, Action<string> updateFilenameFunc)
        {
            if (FormatInfo.FormatsThatSupportMultipleFiles.Contains(specifiedFormatId))
            {
                // A single filename that is not multi-file encoded is treated as a list of one, so
                // both forms go through the array path and are encoded again on update.
                List<string> filenames = MultiFilenameHelpers.IsMultiFileEncodedString(filename) ? MultiFilenameHelpers.DecodeMultipleFilenames(filename) : new List<string> { filename };

                VisitArrayOfFilenamesPreference(actionInfo, specifiedFormatId, FileKey, filenames.Select(fn => fn), (replacements) =>
                {
                    string newFilename = MultiFilenameHelpers.EncodeMultipleFilenames(replacements.Select(r => r).ToList());
                    updateFilenameFunc(newFilename);
                });
                // Multi-file formats never reach the single-filename lookup below. Only the array
                // and per-item keys are searched for them.
                return;
            }
            
            //  Handle regular "old" way
            FindAndReplace(actionInfo, specifiedFormatId, FileKey, filename, updateFilenameFunc, true, false);
        }
        public void VisitFilenamePreference(
            ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, string filename, Action<string> updateFilenameFunc)
        {
            FindAndReplace(
                actionInfo, specifiedFormatId, preferenceKey, filename, updateFilenameFunc, true, false);
        }

        /// <summary>
        /// The visit array of filenames preference.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <param name="specifiedFormatId">
        /// The specified format id.
        /// </param>
        /// <param name="preferenceKey">
        /// The setting key.
        /// </param>
        /// <param name="filenames">
        /// The filename.
        /// </param>
        /// <param name="updateFilenamesFunc">
        /// The update filename func.
        /// </param>
        public void VisitArrayOfFilenamesPreference(
            ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, IEnumerable<string> filenames, Action<IEnumerable<string>> updateFilenamesFunc)
        {
            VisitArrayPreferencePrivate(actionInfo, specifiedFormatId, preferenceKey, filenames, updateFilenamesFunc, FileItemKey);
        }

        /// <summary>
        /// The visit array preference.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <param name="specifiedFormatId">
        /// The specified format id.
        /// </param>
        /// <param name="preferenceKey">
        /// The setting key.
        /// </param>
        /// <param name="items">
        /// The filename.
        /// </param>
        /// <param name="updateItemsFunc">
        /// The update filename func.
        /// </param>
        public void VisitArrayPreference(
            ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, IEnumerable<string> items, Action<IEnumerable<string>> updateItemsFunc)
        {
            VisitArrayPreferencePrivate(actionInfo, specifiedFormatId, preferenceKey, items, updateItemsFunc, ItemKey);
        }

        private void VisitArrayPreferencePrivate(
            ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, IEnumerable<string> items, Action<IEnumerable<string>> updateItemsFunc, PreferenceKeyAttribute individualItemKey)
        {
            // The items are materialised once, so a lazy sequence is not enumerated again by the
            // per-item pass and the whole-array pass.
            var arrOfItems = items as string[] ?? items.ToArray();

            List<string> individualReplacements = new List<string>();
            bool arrayIndividualSettingDefined = false;
            foreach (string oneItem in arrOfItems)
            {
                // Each item is looked up under the per-item key, not the array's key. A miss keeps
                // the original item, so the list stays in order and keeps its length.
                if (
                    FindAndReplace(
                        actionInfo, specifiedFormatId, individualItemKey, oneItem, s => { individualReplacements.Add(s); }, true, false))
                {
                    // We found and replaced an item of the filename array, so we know the that the filename list is defined as 
                    // a collection of filename info.
                    arrayIndividualSettingDefined = true;
                }
                else
                {
                    individualReplacements.Add(oneItem);
                }
            }
            
            //  update array key
            bool replacementIsArray = FindAndReplace(
                actionInfo, specifiedFormatId, preferenceKey, arrOfItems, updateItemsFunc, true, true);

            //  If individual indeces were changed and we didn't just replace the whole array
            if (!replacementIsArray && arrayIndividualSettingDefined)
            {
                // This runs only when at least one item matched and the whole array did not.
                // Unmatched items pass through unchanged.
                updateItemsFunc(individualReplacements.ToArray());
            }
        }

        /// <summary>
        /// The visit simple preference.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <param name="specifiedFormatId">
        /// The specified format id.
        /// </param>
        /// <param name="preferenceKey">
        /// The setting key.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="updateValueFunc">
        /// The update filename func.
        /// </param>
        /// <typeparam name="T">
        /// Type of the value to update.
        /// </typeparam>
        public void VisitSimplePreference<T>(
            ActionInfo actionInfo, FormatId specifiedFormatId, PreferenceKeyAttribute preferenceKey, T value, Action<T> updateValueFunc)
        {
            FindAndReplace(
                actionInfo, specifiedFormatId, preferenceKey, value, updateValueFunc, false, false);
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// The find and replace.
        /// </summary>
        /// <param name="actionInfo">
        /// The action info.
        /// </param>
        /// <param name="formatId">
        /// The format id.
        /// </param>
        /// <param name="settingName">
        /// The setting name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="updateFunc">
        /// The update func.
        /// </param>
        /// <param name="allowSearchByValue">
        /// The allow search by value.
        /// </param>
        /// <typeparam name="T">
        /// The type of the value being changed
        /// </typeparam>
        private bool FindAndReplace<T>(
            ActionInfo actionInfo,
            FormatId formatId,
            PreferenceKeyAttribute settingName,
            T value,
            Action<T> updateFunc,
            bool allowSearchByValue,
            bool needArrayReplacementValue)
        {
            // The sequence number is stored before any match is tried, so every visit advances the
            // count for this action type, format and action id whether or not a replacement
            // happens.
            int sequenceNumber = actionSequenceNumberTracker.StoreAndGetSequenceNumber(actionInfo.ActionType, formatId, actionInfo.ActionId);

            // First try to match the setting value literally.
            FindAndReplaceItem item = this.findAndReplaceItems.FirstOrDefault(
                i => IsSettingMatch(actionInfo, formatId, settingName, i, sequenceNumber) && 
                     ((allowSearchByValue && (i.ValueToFind == null || Equals(i.ValueToFind, value))) ||
                     (!allowSearchByValue && (i.ActionId != -1 || i.SettingName != null))));

            // If no exact match, then try searching by just the setting name, not caring about the setting value that used to be
            if (item == null && allowSearchByValue)
            {
                if (value is string[] arrOfStrings)
                {
                    // value might literally actually be a pipe delimited string.
                    // Check that scenario before resorting to glomming the sub-strings back into a string delimited by the pipe
                    string pipeDelimValue = arrOfStrings.Aggregate("", (prev, current) => (string.IsNullOrEmpty(prev) ? "" : prev + "|") + current);

                    item = this.findAndReplaceItems.FirstOrDefault(
                        i => IsSettingMatch(actionInfo, formatId, settingName, i, sequenceNumber) && Equals(i.ValueToFind, pipeDelimValue));
                }
            }

            if (item != null)
            {
                // Array callers get the replacement split on pipes. "a|b|c" becomes {"a","b","c"},
                // and "" becomes a one-element array holding "".
                object valueToConvert = needArrayReplacementValue ? item.ArrayReplacementValue : item.ReplacementValue;

                // A value that is already of type T is passed on directly. Other types are
                // converted from the replacement string.
                if (valueToConvert is T typedVal)
                {
                    updateFunc(typedVal);
                }
                else
                {
                    // Create a preference of the same type as the value to replace since the replacement value might be an
                    // empty string, and we don't want to use the file format save default in that case
                    valueToConvert = CoreApplicationSettings.ConvertValueFromString(item.ReplacementValue, typeof(T));
                    updateFunc((T)valueToConvert);
                }

                // The count goes up once per replaced setting. An array replaced item by item adds
                // one per matching item, plus one if the whole array also matched.
                this.NumberOfReplacementsMade = this.NumberOfReplacementsMade + 1;
                return true;
            }

            return false;
        }

        private static bool IsSettingMatch(ActionInfo actionInfo, FormatId formatId, PreferenceKeyAttribute settingName, FindAndReplaceItem i, int sequenceNumber)
        {
            // Check if match found is specifically targeted for a given actionId and this actionId matches
            if (i.ActionId != -1 && i.ActionId != actionInfo.ActionId)
            {
                return false;
            }

            // Check if match found is specifically targeted for given actionType
            if ((i.ActionType != ECadCommandType.None && i.ActionType != actionInfo.ActionType))
            {
                return false;
            }

            // Check format Ids match
            if (i.FormatIdToFind != FormatId.WildcardId)
            {
                // In release 2.0, some hard set upgrades were added for two image export formats
                // These formats were now just image import formats, so upgrade the formats to
                // look for the image import instead
                FormatId upgradedFormatId = UpgradeFormatId(formatId, i.FormatIdToFind);

                // Match on format ID
                if (upgradedFormatId != formatId)
                {
                    return false;
                }
            }

            // Check specific sequence match
            if ((i.SequenceNumber != -1) && ((i.SequenceNumber != sequenceNumber) || (formatId == FormatId.InvalidId)))
            {
                return false;
            }

            // Check if setting names match if specified (i.e. don't need to match on this, not specified in search criteria)
            if (i.SettingName?.Equals(settingName.Key) == false)
            {
                // The current key is checked first. A saved OldKey is accepted only when the key
                // attribute defines one.
                if (i.SettingName?.Equals(settingName.OldKey) == true && settingName.OldKey != null)
                {
                    // The setting name match was supposed to be a saved name of a legacy key, but the legacy key had changed
                    // By testing the OldKey, we've ensured the pass-through is supported for the old key still
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// This returns a format id to compare with formatId, not a new format for the action.
        /// </summary>
        private static FormatId UpgradeFormatId(FormatId formatId, FormatId originalFormatIdToFind)
        {
            if (formatId == FormatIds.ImageImportFileFormat)
            {
                if (originalFormatIdToFind == FormatIds.JpegExportFileFormat ||
                    originalFormatIdToFind == FormatIds.TiffExportFileFormat)
                {
                    return FormatIds.ImageImportFileFormat;
                }
            }

            return originalFormatIdToFind;
        }

        /// <summary>
        /// Add a find and replace item to be processed.
        /// </summary>
        /// <param name="actionIdToFind">
        /// The actionId to find.
        /// </param>
        /// <param name="formatIdToFind">
        /// The formatId to find.
        /// </param>
        /// <param name="sequenceNumber">
        /// The sequence number of how many actions of the current type that preceded the application of this action to get here
        /// </param>
        /// <param name="settingNameToFind">
        /// The setting name to find. If null then the underlying property being set. This is used because some legacy actions
        /// might have specified the filename in the underlying setting, versus in the ActionInstance.FileName used now.
        /// </param>
        /// <param name="valueToFind">
        /// The existing value to find.
        /// </param>
        /// <param name="replacementValue">
        /// The replacement value.
        /// </param>
        /// <exception cref="System.Exception">
        /// In the case of attempting to search for an invalid format id.
        /// </exception>
        public void AddFindAndReplaceItem(int actionIdToFind, ECadCommandType actionTypeToFind, FormatId formatIdToFind, int sequenceNumber, string settingNameToFind, object valueToFind, string replacementValue)
        {
            // The invalid format id is refused here because IsSettingMatch treats it specially for
            // sequence matching.
            if (formatIdToFind == FormatId.InvalidId)
            {
                throw new Exception("Searching for an invalid format id is not allowed.");
            }

            // This is a relic of the days when saved filenames of one line file formats were saved as the setting name in AI.ConfigData.
            // This method will call supporting methods twice for each filename occurrence, now allowing the search to succeed against either
            // the legacy setting name or the new key name (which is no longer Filename)
            if (settingNameToFind == LegacyFilenameKey)
            {
                this.AddFindAndReplaceItem(
                    actionIdToFind, actionTypeToFind, formatIdToFind, sequenceNumber, FileKey.Key, valueToFind, replacementValue);

                this.AddFindAndReplaceItem(
                    actionIdToFind, actionTypeToFind, formatIdToFind, sequenceNumber, FileItemKey.Key, valueToFind, replacementValue);
                return;
            }

            var fr = new FindAndReplaceItem(
                actionIdToFind, actionTypeToFind, formatIdToFind, sequenceNumber, settingNameToFind, valueToFind, replacementValue);

            // Contains uses the item's Equals over all seven fields. Items that differ only in
            // replacement value are both accepted, and FirstOrDefault then uses whichever was
            // added first.
            if (findAndReplaceItems.Contains(fr))
            {
                throw new Exception($"There is already search criteria for {fr}");
            }

            // Order matters: lookups return the first match, so earlier items take priority over
            // later, broader ones.
            findAndReplaceItems.Add(fr);
        }

        /// <summary>
        ///     Gets the number of replacements made.
        /// </summary>
        public int NumberOfReplacementsMade { get; private set; }

        /// <summary>
        ///     Gets the number of find and replace items.
        /// </summary>
        public int FindAndReplaceItemCount
        {
            get
            {
                return this.findAndReplaceItems.Count;
            }
        }
        #endregion

        #region Types
        /// <summary>
        ///     Find and replace item.
        /// </summary>
        private class FindAndReplaceItem
        {
            #region Constructors
            /// <summary>
            ///     Initializes a new instance of the <see cref="FindAndReplaceItem" /> class.
            /// </summary>
            /// <param name="actionId">
            /// The action id.
            /// </param>
            /// <param name="actionType">
            /// The action Type.
            /// </param>
            /// <param name="formatIdToFind">
            /// The format id to find.
            /// </param>
            /// <param name="sequenceNumber">
            /// The sequence number.
            /// </param>
            /// <param name="settingName">
            /// The setting name.
            /// </param>
            /// <param name="valueToFind">
            /// The value to find.
            /// </param>
            /// <param name="replacementValue">
            /// The replacement value.
            /// </param>
            public FindAndReplaceItem(int actionId, ECadCommandType actionType, FormatId formatIdToFind, int sequenceNumber, string settingName, object valueToFind, string replacementValue)
            {
                this.ActionId = actionId;
                this.ActionType = actionType;
                this.FormatIdToFind = formatIdToFind;
                this.SequenceNumber = sequenceNumber;
                this.SettingName = settingName;
                this.ValueToFind = valueToFind;
                this.ReplacementValue = replacementValue;
            }
            #endregion

            #region Properties
            /// <summary>
            ///     Gets the action id
            /// </summary>
            public int ActionId { get; }

            /// <summary>
            ///     Gets the action type
            /// </summary>
            public ECadCommandType ActionType { get; }

            /// <summary>
            ///     Gets the format id to find.
            /// </summary>
            public FormatId FormatIdToFind { get; }

            /// <summary>
            ///     Gets the sequence number of this type of action across the entire recipe
            /// </summary>
            public int SequenceNumber { get; }

            /// <summary>
            ///     Gets the setting name.
            /// </summary>
            public string SettingName { get; }

            /// <summary>
            ///     Gets the value to find.
            /// </summary>
            public object ValueToFind { get; }

            /// <summary>
            ///     Gets the replacement value.
            /// </summary>
            public string ReplacementValue { get; }

            /// <summary>
            /// Gets the replacement value (array)
            /// </summary>
            public string[] ArrayReplacementValue
            {
                get
                {
                    // A null replacement throws here only when an array replacement is needed.
                    // Scalar callers can receive null.
                    string replacementValueString = this.ReplacementValue ?? throw new Exception("Replacement value must be a string with pipe delimiters, example: 'a|b|c'");
                    return replacementValueString.Split(new[] {"|"}, StringSplitOptions.None);
                }
            }
            #endregion

            #region Public Methods and Operators
            /// <summary>
            /// The equals.
            /// </summary>
            /// <param name="obj">
            /// The obj.
            /// </param>
            /// <returns>
            /// True if valued equal
            /// </returns>
            public override bool Equals(object obj)
            {
                if (!(obj is FindAndReplaceItem other))
                {
                    return false;
                }

                return Equals(other);
            }

            /// <summary>
            /// The equals.
            /// </summary>
            /// <param name="other">
            /// The other.
            /// </param>
            /// <returns>
            /// True if equal
            /// </returns>
            private bool Equals(FindAndReplaceItem other)
            {
                return this.ActionId == other.ActionId 
                    && this.ActionType == other.ActionType 
                    && this.FormatIdToFind == other.FormatIdToFind 
                    && this.SequenceNumber == other.SequenceNumber
                    && string.Equals(this.SettingName, other.SettingName) 
                    && object.Equals(this.ValueToFind, other.ValueToFind) 
                    && object.Equals(this.ReplacementValue, other.ReplacementValue);
            }

            /// <summary>
            /// The get hash code.
            /// </summary>
            /// <returns>
            /// Hash code created just for the ActionId and replacement value.
            /// </returns>
            public override int GetHashCode()
            {
                unchecked
                {
                    // The hash uses only the action id and the replacement value. This is
                    // consistent with Equals because equal items share both fields.
                    return (this.ActionId * 397) ^ (this.ReplacementValue != null ? this.ReplacementValue.GetHashCode() : 0);
                }
            }

            /// <summary>
            /// The to string.
            /// </summary>
            /// <returns>
            /// The <see cref="string" />.
            /// </returns>
            public override string ToString()
            {
                return $"Search Criteria:  action ID = {this.ActionId}, action type = {this.ActionType}, format id = {this.FormatIdToFind}, sequence # = {this.SequenceNumber}, setting name = {this.SettingName}, value to find = {this.ValueToFind}, replacement value = {this.ReplacementValue}";
            }
            #endregion
        }
        #endregion
    }

    public class Hyperlink : IXmlSerializable, IEquatable<Hyperlink>
    {
        #region // Properties
        public Uri Link { get; private set; }
        public string Text { get; private set; }
        public string Name { get; private set; }
        #endregion

        public Hyperlink(string link, string text, string name = "")
        {
            // new Uri throws on a null or relative string. The default empty Name is written back
            // as an empty attribute.
            this.Link = new Uri(link);
            this.Text = text;
            this.Name = name;
        }

        public Hyperlink()
        {
            this.Link = null;
            this.Text = null;
            this.Name = null;
        }

        #region // IEquatable bits
        public bool Equals(Hyperlink other)
        {
            if (other == null)
                return false;

            // Uri equality is used for Link, so the comparison follows Uri semantics rather than
            // plain string text.
            return this.Link == other.Link && this.Text == other.Text && this.Name == other.Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return Equals(obj as Hyperlink);
        }

        public override int GetHashCode()
        {
            // The hash throws when Link, Text or Name is null, for example on an instance from the
            // parameterless constructor that has not been read yet.
            return (((unchecked(17 * 23) + this.Link.GetHashCode()) * 23 + this.Text.GetHashCode()) * 23 + this.Name.GetHashCode());
        }

        public static bool operator ==(Hyperlink link1, Hyperlink link2)
        {
            // When link1 is null, the result comes from object.Equals: true only if both are null.
            return (link1?.Equals(link2)) ?? object.Equals(link1, link2);
        }

        public static bool operator !=(Hyperlink link1, Hyperlink link2)
        {
            // When link1 is null, the inner expression is null, so the result falls to
            // !object.Equals(null, link2).
            return !(link1?.Equals(link2)) ?? !object.Equals(link1, link2);
        }

        public override string ToString()
        {
            return "[" + this.Text + "](" + this.Link.ToString() + ")";
        }
        #endregion

        #region // IXMLserializable bits
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Url");
            // A null Name or Text is written with no attribute value, but reading it back still
            // requires href to be present.
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("displayName", this.Text);
            writer.WriteAttributeString("href", this.Link.ToString());
            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // A serializer may place the reader on its own wrapper element around the Url element.
            reader.MoveToContent();
            bool wrapped = (reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.LocalName != "Url") && !reader.IsEmptyElement;
            int wrapperDepth = reader.Depth;
            if (wrapped)
            {
                reader.ReadStartElement();
            }

            // Only a Url element is read. Any other element leaves all properties unchanged.
            if ((reader.MoveToContent() == System.Xml.XmlNodeType.Element) && (reader.LocalName == "Url"))
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                    {
                        if (reader.LocalName == "Url")
                        {
                            // Attributes are read in any order. An unknown attribute throws, which
                            // stops reading at the first unknown one.
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.LocalName == "href")
                                {
                                    this.Link = new Uri(reader.Value);
                                }
                                else if (reader.LocalName == "displayName")
                                {
                                    this.Text = reader.Value;
                                }
                                else if (reader.LocalName == "name")
                                {
                                    this.Name = reader.Value;
                                }
                                else
                                {
                                    // The message shows the attribute's value, not its name.
                                    throw (new NotImplementedException("attribute " + reader.Value + " is not supported."));
                                }
                            }
                        }

                        break;
                    }
                }
            }

            if (wrapped)
            {
                reader.MoveToElement();
                while (!(reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Depth == wrapperDepth) && reader.Read())
                {
                }

                reader.Read();
            }
        }
        #endregion IXMLSerializable Members
    }

    public static class MeasuresAndUnits
    {
        /// <summary>
        /// Converts the specified in value from the given units to the "to" units
        /// ex: Convert(12, ELengthUnit.Millimeter, ELengthUnit.Inch)
        /// ex: result is: 0.472440945 inches = 12 millimeters
        /// </summary>
        /// <param name="inValue">
        /// The in Value.
        /// </param>
        /// <param name="inFromUnits">
        /// The in From Units.
        /// </param>
        /// <param name="inToUnits">
        /// The in To Units.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public static double Convert(double inValue, ELengthUnit inFromUnits, ELengthUnit inToUnits)
        {
            // The factor method checks the units again, so None is refused either way.
            ValidateFromToUnits(inFromUnits, inToUnits);

            // Both units go through meters. 12 mm gives 12 × 0.001 / 0.0254 ≈ 0.4724 in.
            double conversionFactor = ConversionFactor(inFromUnits, inToUnits);
            return inValue * conversionFactor;
        }

        public static double ConversionFactor(ELengthUnit inFromUnits, ELengthUnit inToUnits)
        {
            ValidateFromToUnits(inFromUnits, inToUnits);

            double meters = ConversionFactorToMeter(inFromUnits);
            // Dividing by the target factor inverts it. For Foot, 1/0.3048 ≈ 3.2808 ft per meter.
            double convertMeterToUnit = 1 / ConversionFactorToMeter(inToUnits);
            return meters * convertMeterToUnit;
        }

        private static void ValidateFromToUnits(ELengthUnit inFromUnits, ELengthUnit inToUnits)
        {
            if (inFromUnits == ELengthUnit.None)
            {
                throw new ArgumentException(nameof(inFromUnits));
            }

            if (inToUnits == ELengthUnit.None)
            {
                throw new ArgumentException(nameof(inToUnits));
            }
        }

        private static double ConversionFactorToMeter(ELengthUnit inFromUnits)
        {
            double retConversionFactor;
            switch (inFromUnits)
            {
                case ELengthUnit.Nanometer:
                    retConversionFactor = 1e-9;
                    break;
                case ELengthUnit.Micrometer:
                    retConversionFactor = 1e-6;
                    break;
                case ELengthUnit.Millimeter:
                    retConversionFactor = 1e-3;
                    break;
                case ELengthUnit.Centimeter:
                    retConversionFactor = 1e-2;
                    break;
                case ELengthUnit.Decimeter:
                    retConversionFactor = 0.1;
                    break;
                case ELengthUnit.Meter:
                    retConversionFactor = 1;
                    break;
                case ELengthUnit.Kilometer:
                    retConversionFactor = 1e+3;
                    break;
                case ELengthUnit.Inch:
                    retConversionFactor = 0.0254;
                    break;
                case ELengthUnit.Foot:
                    retConversionFactor = 0.3048;
                    break;
                case ELengthUnit.Mile:
                    retConversionFactor = 1609.344;
                    break;
                case ELengthUnit.MilliInch:
                    retConversionFactor = 2.54e-5;
                    break;
                case ELengthUnit.MicroInch:
                    retConversionFactor = 2.54e-8;
                    break;
                // Any enum value not listed here, including new members, throws, so each new unit
                // needs a case.
                default:
                    throw new Exception("Unexpected length unit");
            }

            return retConversionFactor;
        }

        /// <summary>
        /// Converts the specified in value from the given units to the "to" units
        ///  Radians = Degrees * 0.017453292519943295 (2x PI / 360)
        ///  Degrees = Radians * 57.29577951308232 (360 / 2x PI)
        /// </summary>
        /// <param name="inValue">
        /// The in Value.
        /// </param>
        /// <param name="inFromUnits">
        /// The in From Units.
        /// </param>
        /// <param name="inToUnits">
        /// The in To Units.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public static double Convert(double inValue, EAngleUnit inFromUnits, EAngleUnit inToUnits)
        {
            // Example: 180 degrees × π/180 ≈ 3.14159 radians.
            const double degreesToRadians = 2.0 * System.Math.PI / 360.0;
            const double radiansToDegrees = 360 / (2.0 * System.Math.PI);

            // Faster implementation for same units
            if (inFromUnits == inToUnits)
            {
                // Same units return the value unchanged, so no rounding is added.
                return 1.0 * inValue;
            }

            double retConversionFactor;
            // Any source unit other than Radian is taken as degrees. This is correct only while
            // EAngleUnit holds these two values.
            if (inFromUnits == EAngleUnit.Radian)
            {
                retConversionFactor = radiansToDegrees * inValue;
            }
            else
            {
                retConversionFactor = degreesToRadians * inValue;
            }

            return retConversionFactor;
        }
    }

    /// <summary>
    /// Helper functions for getting the rotation angle based on the enumeration setting
    /// </summary>
    public static class RotationAngleSettingHelpers
    {
        /// <summary>
        /// Gets the rotation angle in degrees based on the rotation angle tied to the rotated flip enumeration values
        /// </summary>
        /// <param name="angle">Rotation angle setting</param>
        /// <returns>Rotation angle in degrees.</returns>
        public static float GetRotateFlipTypeRotationAngle(RotationAngleSetting angle)
        {
            // Values other than the three listed, including the zero setting, give 0 degrees.
            switch (angle)
            {
                case RotationAngleSetting.Ninty:
                    return 90;
                case RotationAngleSetting.OneEighty:
                    return 180;
                case RotationAngleSetting.TwoSeventy:
                    return 270;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the rotation angle in degrees based on the rotation angle tied to the rotated flip enumeration values
        /// </summary>
        /// <param name="angle">Rotation angle setting</param>
        /// <returns>RotateFlipType enum value.</returns>
        public static System.Drawing.RotateFlipType GetRotateFlipType(RotationAngleSetting angle)
        {
            // The mapping matches GetRotateFlipTypeRotationAngle case by case, so the two must be
            // changed together.
            switch (angle)
            {
                case RotationAngleSetting.Ninty:
                    return System.Drawing.RotateFlipType.Rotate90FlipNone;
                case RotationAngleSetting.OneEighty:
                    return System.Drawing.RotateFlipType.Rotate180FlipNone;
                case RotationAngleSetting.TwoSeventy:
                    return System.Drawing.RotateFlipType.Rotate270FlipNone;
                default:
                    return System.Drawing.RotateFlipType.RotateNoneFlipNone;
            }
        }
    }

    /// <summary>
    /// Store a PDF Property, so that we can pass the information in one java call
    /// </summary>
    [Serializable]
    public class PdfProperty
    {
        public PdfProperty(string name2, string value2)
        {
            this.Name = name2;
            this.Value = value2;
        }

        /// <summary>
        ///  get set the name of the property both for java and external MIS use
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// get set the value of the property both for java and external MIS use
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Define a range of pages within a PDF document
    /// </summary>
    [Serializable]
    public class PdfPageRange
    {
        /// <summary>
        /// the page to start on -- 0 based. default is 0
        /// </summary>
        public int? startPage;

        /// <summary>
        /// the page to end on -- 0 based. default is 2,147,483,647 -- int max value
        /// </summary>
        public int? endPage;

        /// <summary>
        /// should this cover all pages, or use odd / even pages only.
        /// default is all pages
        /// </summary>
        public PdfPageSpec? pageSpec;

        /// <summary>
        /// Constructor -- set defaults
        /// </summary>
        public PdfPageRange()
        {
            // The end defaults to int.MaxValue, so with the 0 start the range covers every page
            // whatever the document length.
            this.startPage = 0;
            this.endPage = int.MaxValue;
            this.pageSpec = PdfPageSpec.kPDAllPages;
        }
    }

    /// <summary>
    /// Find/Replace information on pdf nodes
    /// </summary>
    public abstract class PdfWatermarkInformation
    {
        /// <summary>
        /// constructor -- can only add params here -- set the params subobjects in derived class
        /// </summary>
        public PdfWatermarkInformation(PdfAddWatermarkParams addParams)
        {
            // This assignment replaces the initializer's default instance, so a null argument
            // leaves Params null.
            this.Params = addParams;
        }

        /// <summary>
        /// get the type of this watermark
        /// </summary>
        public abstract PdfWatermarkType Type { get; }

        /// <summary>
        ///  get set the PdfAddWatermarkParams for this watermark - this pertains to all file types
        /// </summary>
        public PdfAddWatermarkParams Params { get; } = new PdfAddWatermarkParams();
    }

    /// <summary>
    /// Find/Replace information on pdf text nodes
    /// </summary>
    public class PdfTextWatermarkInformation : PdfWatermarkInformation
    {
        /// <summary>
        /// constructot -- initialize params
        /// </summary>
        public PdfTextWatermarkInformation(PdfWatermarkTextParams textParams, PdfAddWatermarkParams addParams)
            : base(addParams)
        {
            // A null textParams leaves TextParams null, since the initializer runs first and is
            // then overwritten.
            this.TextParams = textParams;
        }

        /// <summary>
        /// get the type -- text
        /// </summary>
        public override PdfWatermarkType Type
        {
            get
            {
                return PdfWatermarkType.Text;
            }
        }

        /// <summary>
        ///  get set the PdfWatermarkTextParams for this watermark
        /// </summary>
        public PdfWatermarkTextParams TextParams { get; } = new PdfWatermarkTextParams();
    }

    /// <summary>
    /// Find/Replace information on pdf file nodes
    /// </summary>
    public class PdfFileWatermarkInformation : PdfWatermarkInformation
    {
        /// <summary>
        /// constructor -- init params
        /// </summary>
        public PdfFileWatermarkInformation(PdfWatermarkFileParams fileParams, PdfAddWatermarkParams addParams)
            : base(addParams)
        {
            // As with the text form, the argument overwrites the initializer, including with null.
            this.FileParams = fileParams;
        }

        /// <summary>
        /// get the type -- file
        /// </summary>
        public override PdfWatermarkType Type
        {
            get
            {
                return PdfWatermarkType.File;
            }
        }

        /// <summary>
        /// Get the  PdfWatermarkFileParams
        /// </summary>
        public PdfWatermarkFileParams FileParams { get; } = new PdfWatermarkFileParams();
    }

    /// <summary>
    /// Store PdfWatermarkTextParams, so that we can pass the information in one java call
    /// apply to text watermarks only
    /// </summary>
    [Serializable]
    public class PdfWatermarkTextParams
    {
        /// <summary>
        /// the text to add
        /// </summary>
        public string srcText;

        /// <summary>
        /// Gets or sets the Color.ARGB of the watermark text color.
        /// </summary>
        public int TextColorARGB
        {
            get
            {
                // This is the serialised form of color. The Color field is XmlIgnore, so XML
                // round-trips go through this ARGB integer.
                return this.color.ToArgb();
            }

            set
            {
                // FromArgb yields an unnamed colour, so a named colour such as Black comes back
                // equal in ARGB but not by name.
                this.color = System.Drawing.Color.FromArgb(value);
            }
        }

        /// <summary>
        ///  how to align the watermark horizontally: kPDHorizLeft, kPDHorizRight or kPDHorizCenter. Default is kPDHorizCenter.
        /// </summary>
        public PdfHorizAlign textAlign = PdfHorizAlign.kPDHorizCenter;

        /// <summary>
        /// the font name to use. must be installed on the machine. Default is Arial
        /// </summary>
        public string fontName = "Arial";

        /// <summary>
        /// font size. Default is 72.
        /// </summary>
        public float fontSize = 72.0f;

        /// <summary>
        /// the text color. Default is black.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Drawing.Color color = System.Drawing.Color.Black;
    }

    /// <summary>
    /// Store PdfAddWatermarkFileParams, so that we can pass the information in one java call
    /// </summary>
    [Serializable]
    public class PdfWatermarkFileParams
    {
        /// <summary>
        /// the path of the PDF file to use as watermark
        /// </summary>
        public string filePath;

        /// <summary>
        /// the page number (1-based) in the watermark file to use as the watermark. Default is 1.
        /// </summary>
        public int pageNumber = 1;
    }

    /// <summary>
    /// Class to support the PDF watermarks
    /// </summary>
    [Serializable]
    public class PdfAddWatermarkParams
    {
        /// <summary>
        /// what comprises a watermark
        /// </summary>
        public enum PDWatermarkDrawOption
        {
            /// <summary>
            ///  try to make watermark an annotation - if we fail, do form XObject
            /// </summary>
            kPDWatermarkTryAnnotation,

            /// <summary>
            /// try to make watermark a form XObject (no Paths) - if we fail, do annotation
            /// </summary>
            kPDWatermarkTryFormXObject,

            /// <summary>
            /// watermark will be an annotation
            /// </summary>
            kPDWatermarkAnnotation,

            /// <summary>
            /// watermark will be a form XObject
            /// </summary>
            kPDWatermarkFormXObject
        }

        /// <summary>
        /// Constructor with default values
        /// </summary>
        public PdfAddWatermarkParams()
        {
            this.rotation = 0.0f;
            this.horizAlign = PdfHorizAlign.kPDHorizCenter;
            this.horizValue = 0.0f;
            this.vertAlign = PdfVertAlign.kPDVertCenter;
            this.vertValue = 0.0f;
            this.opacity = 1.0f;
            this.showOnPrint = true;
            this.showOnScreen = true;
            this.fixedPrint = false;
            this.zOrderTop = true;
            this.percentageVals = false;
            this.scale = 1.0f;
            this.targetRange = new PdfPageRange();
            // The default is a plain form XObject, with no annotation fallback.
            this.wtrmrkDrawOption = PDWatermarkDrawOption.kPDWatermarkFormXObject;
        }

        /// <summary>
        /// the pages to add to - default is all.
        /// </summary>
        public PdfPageRange targetRange;

        /// <summary>
        /// Determines whether the watermark is fixed-print. Default is false.
        /// </summary>
        public bool fixedPrint;

        /// <summary>
        /// Indicates if the watermark should be added on the top of the document.
        /// </summary>
        public bool zOrderTop;

        /// <summary>
        /// Indicates whether the watermark should be visible on the screen.
        /// </summary>
        public bool showOnScreen;

        /// <summary>
        /// Indicates whether the watermark should be visible on the print.
        /// </summary>
        public bool showOnPrint;

        /// <summary>
        /// Determines the horizontal alignment of the placement position - left, center or right. Default is kPDHorizCenter.
        /// </summary>
        public PdfHorizAlign horizAlign;

        /// <summary>
        /// Determines the vertical alignment of the placement position - top, middle or bottom. Default is kPDVertCenter.
        /// </summary>
        public PdfVertAlign vertAlign;

        /// <summary>
        /// horizontal offset from vertical alignment.
        /// </summary>
        public float horizValue;

        /// <summary>
        /// vertical offset from horiz alignment
        /// </summary>
        public float vertValue;

        /// <summary>
        /// offset values are interpreted as fraction of the width of the page. Only used in combination with kPDHorizLeft and kPDHorizRight.
        /// </summary>
        public bool percentageVals;

        /// <summary>
        /// the amount to reduce or enlarge the watermark size - only uses width (height maintained proportionally)
        /// </summary>
        public float scale;

        /// <summary>
        /// As stated from the documentation -- 
        /// the angle to rotate the watermark in degrees (0-360 cw). Default is 0.
        /// </summary>
        public float rotation;   //in degrees

        /// <summary>
        /// An integer from 0 (fully transparent) to 1 (fully opaque). Default is 1.
        /// </summary>
        public float opacity;

        /// <summary>
        /// Determines whether a watermark is drawn as annotation or a Form XObject. 
        /// When PDWatermarkTryAnnotation or PDWatermarkTryFormXObject are used and the system fails to add the desired type of watermarks, a fallback mechanism adds the other type of watermarks instead.
        /// </summary>
        public PDWatermarkDrawOption wtrmrkDrawOption;
    }

    /// <summary>
    /// Class to help store comment information for the MIS apps.
    /// </summary>
    public class PdfComment
    {
        /// <summary>
        /// get set the author
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// get set the date
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// get set the type of the annotation
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// get set the page number
        /// </summary>
        public uint PageNumber { get; set; }

        /// <summary>
        /// get set the content of the comment
        /// </summary>
        public string Content { get; set; }
    }

    /// <summary>
    /// a container for holding a collection of java PdfComment objects in c# with our PdfComment objects
    /// </summary>
    public class PdfCommentCollection : IPdfCommentCollection
    {
        /// <summary>
        /// holds the collection of pdf comments
        /// </summary>
        private readonly List<PdfComment> pdfComments = new List<PdfComment>();

        /// <summary>
        /// add the pdf comment
        /// </summary>
        /// <param name="pdfComment">the pdfComment to add</param>
        public void AddComment(Selmevex.Core.Framework.Utility.PdfComment pdfComment)
        {
            this.pdfComments.Add(pdfComment);
        }

        /// <summary>
        /// get the comments
        /// </summary>
        /// <returns>a collection of comments</returns>
        public IEnumerable<PdfComment> GetComments()
        {
            // The read-only wrapper is a live view, so comments added later show up in an
            // enumeration already handed out.
            return this.pdfComments.AsReadOnly();
        }

        /// <summary>
        /// get the number of comments
        /// </summary>
        public int Count
        {
            get { return this.pdfComments.Count; }
        }
    }

    /// <summary>
    /// Map Class with two levels.
    /// The outer map maps a key to an inner map.
    /// The inner map is Hash so that value location is relatively quick.
    /// The inner keys are strings.
    /// </summary>
    /// <typeparam name="TOuterKey">Outer Map</typeparam>
    /// <typeparam name="TInnerKey">Inner Map</typeparam>
    [Serializable]
    public class MapHash<TOuterKey, TInnerKey>
    {
        private readonly Dictionary<TOuterKey, HashSet<TInnerKey>> outerMap;

        public MapHash(int outerSize)
        {
            this.outerMap = new Dictionary<TOuterKey, HashSet<TInnerKey>>(outerSize);
        }

        public int OuterCount
        {
            get { return this.outerMap.Count; }
        }

        public IEnumerable<TOuterKey> OuterKeys
        {
            get { return this.outerMap.Keys; }
        }

        public int Count
        {
            get
            {
                // The total is summed on each call, one entry per outer key.
                return this.outerMap.Keys.Sum(k =>
                    GetInnerKeysCount(k));
            }
        }

        public void Add(TOuterKey outerKey, TInnerKey innerKey)
        {
            HashSet<TInnerKey> innerMap = GetInnerMapAddIfMissing(outerKey);

            // Adding a duplicate inner key is ignored, and the outer key stays with its one set.
            innerMap.Add(innerKey);
        }

        private HashSet<TInnerKey> GetInnerMapAddIfMissing(TOuterKey outerKey)
        {
            this.outerMap.TryGetValue(outerKey, out HashSet<TInnerKey> innerMap);

            // TryGetValue sets innerMap to null on a miss, so a missing key gets a new empty set.
            if (innerMap == null)
            {
                innerMap = new HashSet<TInnerKey>();
                this.outerMap.Add(outerKey, innerMap);
            }

            return innerMap;
        }

        private HashSet<TInnerKey> GetInnerMap(TOuterKey outerKey)
        {
            this.outerMap.TryGetValue(outerKey, out HashSet<TInnerKey> innerMap);
            return innerMap;
        }

        public bool HasValue(TOuterKey outerKey, TInnerKey innerKey)
        {
            HashSet<TInnerKey> innerMap = GetInnerMap(outerKey);

            if (innerMap == null) return false;

            if (innerMap.Contains(innerKey)) return true;

            return false;
        }

        public void Clear(TOuterKey outerKey)
        {
            var innerMap = GetInnerMap(outerKey);
            // This empties the set but keeps the outer key, so OuterCount still counts it, unlike
            // RemoveInnerKeyAndRemoveOuterKeyIfEmpty.
            innerMap?.Clear();
        }

        public void Clear()
        {
            this.outerMap.Clear();
        }

        /// <summary>
        /// Removes the item at the inner key level.
        /// If the count at the inner key level is zero,
        /// then removes the outer key.
        /// </summary>
        /// <param name="outerKey">Outer key to remove</param>
        /// <param name="innerKey">Inner key to remove</param>
        /// <returns>True if removed</returns>
        public bool RemoveInnerKeyAndRemoveOuterKeyIfEmpty(TOuterKey outerKey, TInnerKey innerKey)
        {
            HashSet<TInnerKey> innerMap = GetInnerMap(outerKey);

            if (innerMap != null)
            {
                bool removedItem = innerMap.Remove(innerKey);

                // The outer key is dropped only when this removal leaves the set empty. A set
                // emptied by Clear(outerKey) keeps its key.
                if (removedItem && innerMap.Count == 0)
                {
                    this.outerMap.Remove(outerKey);
                }

                return removedItem;
            }

            return false;
        }

        public IEnumerable<TInnerKey> GetInnerKeys(TOuterKey outerKey)
        {
            HashSet<TInnerKey> innerMap = GetInnerMap(outerKey);

            // A missing key gives a new empty array. A present key gives the live set, which
            // changes as the map changes.
            if (innerMap == null) return new TInnerKey[0];

            return innerMap;
        }

        public int GetInnerKeysCount(TOuterKey outerKey)
        {
            HashSet<TInnerKey> innerMap = GetInnerMap(outerKey);

            if (innerMap == null) return 0;

            return innerMap.Count;
        }

        public bool RemoveOuterKey(TOuterKey outerKey)
        {
            return this.outerMap.Remove(outerKey);
        }
    }

    /// <summary>
    /// A class to allow a file name editor with the SelmevexLegacy assembly files.
    /// </summary>
    public class CoreFileNameEditor : System.Drawing.Design.UITypeEditor
    {
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            string fileName = (string)value;

            // When isRelativePath is true, the chosen file is turned back into a relative path
            // before it is returned.
            var absolutePath = RelativePathHelper.GetAbsolutePath(fileName, out bool isRelativePath);
            bool fileVersionIsDirectory;
            try
            {
                // Directory.Exists is checked so a folder value opens the dialog inside that
                // folder with no file name set.
                fileVersionIsDirectory = System.IO.Directory.Exists(absolutePath);
            }
            catch (Exception)
            {
                fileVersionIsDirectory = false;
            }

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    AddExtension = true,
                    AutoUpgradeEnabled = true,
                    CheckFileExists = true,
                    CheckPathExists = true,
                    Filter = "All Files (*.*)|*.*",
                    FilterIndex = 0,
                    Multiselect = false,
                    Title = "Open File...",
                    ReadOnlyChecked = false,
                    ShowReadOnly = false
                };

            try
            {
                // Default to no initial value, in case the VS is stumbling over
                // these attributes
                if (string.IsNullOrEmpty(absolutePath))
                {
                    openFileDialog.InitialDirectory = "";
                }
                else
                {
                    openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(absolutePath);
                }

                // For a folder, the directory part of its path is used above, so the dialog opens
                // in its parent folder.
                openFileDialog.FileName = fileVersionIsDirectory ? "" : System.IO.Path.GetFileName(absolutePath);
            }

            // This call to InitialDirectory fails occasionally when there are embedded quotes
            // around the initial directory
            catch (Exception)
            {
            }

            // Prompt the user for the file name to set
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileName = openFileDialog.FileName;
            }

            // The relative conversion also runs when the dialog is cancelled, so the value
            // returned is the original relative value sent through both helpers.
            if (isRelativePath)
            {
                fileName = RelativePathHelper.GetRelativePath(fileName);
            }

            // Return the current value so that if the user cancels the change, the value is unchanged.
            return fileName;
        }
    }
}
