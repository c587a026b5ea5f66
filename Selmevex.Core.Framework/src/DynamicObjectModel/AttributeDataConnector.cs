/*
 * Provides the base for connectors that get, convert, validate, set and revert values of dynamic
 * attributes on dynamic objects by calling per-attribute delegates. A derived class registers each
 * attribute with AddSupportedAttribute from an AttributeWiring. That call fills two dictionaries
 * under the same attribute id: the public attribute info and the private delegate entry. The
 * public operations look up the entry and turn a KeyNotFoundException into an
 * AttributeDataConnectorException. GoOffline sets a deadline after which GetValue returns the
 * connector to Normal; while offline, reads yield the data model's or the attribute's offline
 * value. Attributes with a positive ValueCacheInterval have their values cached per context key
 * and attribute, never while offline, and SetValue drops the cached entry first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public abstract class AttributeDataConnector : IAttributeDataConnector
    {
        /// <summary>
        /// Deadline in CurrentTickMilliseconds units, written by GoOffline and read only while the
        /// status is Offline.
        /// </summary>
        private long returnToOnlineTime;
        /// <summary>
        /// Created on the first read of Preferences; if CreatePreferences returns null it stays
        /// null and creation is tried again on the next read.
        /// </summary>
        private ICoreApplicationSettings preferences;

        protected AttributeDataConnector(AttributeDataConnectorId id, AttributeDataConnectorModel dataModel)
        {
            Id = id;
            DataModel = dataModel;
            // Defaults to the shared logging document; the public setter lets it be replaced after
            // construction.
            Logger = LoggingDocument.Instance;
        }

        /// <summary>
        /// Replaced as a whole object by GoOffline and GoOnline rather than changed in place.
        /// </summary>
        public AttributeDataConnectorStatus CurrentStatus { get; private set; } = new AttributeDataConnectorStatus(AttributeDataConnectorState.Normal, string.Empty);

        /// <summary>
        /// Ticks are 100 ns units, so dividing by TicksPerMillisecond (10,000) gives milliseconds,
        /// e.g. 15,000,000 ticks → 1,500 ms; the offline deadline and every CacheValue timestamp
        /// use this same clock.
        /// </summary>
        private static long CurrentTickMilliseconds => DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

        /// <summary>
        /// Public description of each registered attribute; its index is the count at registration,
        /// so the first attribute gets 0 and the second 1.
        /// </summary>
        private readonly Dictionary<DynamicAttributeId, IDynamicAttributeInfo> attributeInfo = new Dictionary<DynamicAttributeId, IDynamicAttributeInfo>();
        /// <summary>
        /// Delegate entries keyed like attributeInfo; AddSupportedAttribute and
        /// ClearSupportedAttributes change both together, so an id found in one is found in the
        /// other.
        /// </summary>
        private readonly Dictionary<DynamicAttributeId, AttributeEntry> internalAttributeInfo = new Dictionary<DynamicAttributeId, AttributeEntry>();
        /// <summary>
        /// Cached values keyed by object context key plus attribute id; only filled for attributes
        /// with a positive ValueCacheInterval or through AddValueToCache.
        /// </summary>
        private readonly Dictionary<CacheKey, CacheValue> cachedValues = new Dictionary<CacheKey, CacheValue>();

        /// <summary>
        /// timeToBeOffline is in milliseconds; e.g. at 10,000 ms with 5,000 the deadline becomes
        /// 15,000. A later call replaces the deadline instead of extending it, and a negative time
        /// gives a deadline already passed.
        /// </summary>
        protected void GoOffline(long timeToBeOffline, string reason)
        {
            long currentTimeMilliseconds = CurrentTickMilliseconds;
            returnToOnlineTime = currentTimeMilliseconds + timeToBeOffline;

            // overflow check
            if (returnToOnlineTime < currentTimeMilliseconds)
            {
                // Adding long.MaxValue to a positive time wraps negative; clamping keeps the
                // connector offline until GoOnline is called directly.
                returnToOnlineTime = long.MaxValue;
            }

            // Logged at Error level on every call, including when the connector is already
            // offline.
            Logger.Log(LoggingLevel.Error, "error", string.Format(CultureInfo.CurrentCulture, "An offline condition occurred in attribute data connector '{0}'. Offline time = '{1}' milliseconds; message = '{2}'.", DisplayName, timeToBeOffline, reason));
            CurrentStatus = new AttributeDataConnectorStatus(AttributeDataConnectorState.Offline, reason);
        }

        /// <summary>
        /// Read again after a get delegate runs, so a delegate that calls GoOffline changes the
        /// result of the same read.
        /// </summary>
        protected bool IsOffline => CurrentStatus.State == AttributeDataConnectorState.Offline;

        public AttributeDataConnectorId Id { get; }
        public abstract string DisplayName { get; }
        public virtual string SimpleDisplayName => DisplayName;
        public virtual bool MultipleInstancesAllowed => false;
        /// <summary>
        /// Live view of the dictionary values, so it follows later registrations and clears.
        /// </summary>
        public IEnumerable<IDynamicAttributeInfo> SupportedAttributes => attributeInfo.Values;
        public AttributeDataConnectorModel DataModel { get; }
        public ILoggingDocument Logger { get; set; }

        public ICoreApplicationSettings Preferences
        {
            get
            {
                if (preferences == null)
                {
                    preferences = CreatePreferences();

                    if (preferences != null)
                    {
                        // Reached only when the field was null and creation succeeded, so the
                        // handler is attached once per created settings object.
                        preferences.PropertyChanged += preferences_PropertyChanged;
                    }
                }

                return preferences;
            }
        }

        private void preferences_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPreferenceChanged(e.PropertyName);
        }

        /// <summary>
        /// Hook for derived classes; receives the name of each changed setting of the object from
        /// CreatePreferences.
        /// </summary>
        protected virtual void OnPreferenceChanged(string propertyName)
        {
        }

        /// <summary>
        /// Returning null leaves Preferences null and no change events are forwarded.
        /// </summary>
        protected virtual ICoreApplicationSettings CreatePreferences()
        {
            // default no-op
            return null;
        }

        /// <summary>
        /// Only GetValue calls this, so the other operations don't end an expired offline period by
        /// themselves.
        /// </summary>
        protected void GoOnlineIfOfflineTimeoutExpired()
        {
            if (IsOffline && CurrentTickMilliseconds >= returnToOnlineTime)
            {
                GoOnline();
            }
        }

        /// <summary>
        /// Leaves returnToOnlineTime as is; it is ignored while Normal and overwritten by the next
        /// GoOffline.
        /// </summary>
        protected void GoOnline()
        {
            CurrentStatus = new AttributeDataConnectorStatus(AttributeDataConnectorState.Normal, string.Empty);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an id already registered; attributeInfo is
        /// added first, so such a duplicate changes neither dictionary. Reassigning wiring
        /// properties afterwards has no effect on the registered attribute.
        /// </summary>
        protected void AddSupportedAttribute(AttributeWiring attributeWiring)
        {
            attributeInfo.Add(attributeWiring.AttributeType.Id, new DynamicAttributeInfo(attributeWiring.AttributeType, attributeWiring.ApplicableObjectTypes, attributeWiring.CanEdit, attributeInfo.Count));
            // The wiring's GetPossibleEnumerationValuesDelegate fills the entry's
            // GetPossibleEnumeratedValuesDelegate.
            internalAttributeInfo.Add(attributeWiring.AttributeType.Id, new AttributeEntry(attributeWiring.GetValueDelegate, attributeWiring.ConvertValueToTextDelegate, attributeWiring.SetValueDelegate, attributeWiring.RevertValueDelegate, attributeWiring.ValidateValueDelegate, attributeWiring.GetPossibleEnumerationValuesDelegate, attributeWiring.DefaultOfflineValue));
        }

        /// <summary>
        /// Leaves cachedValues untouched, so entries for removed attributes stay until replaced or
        /// removed.
        /// </summary>
        protected void ClearSupportedAttributes()
        {
            attributeInfo.Clear();
            internalAttributeInfo.Clear();
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public IDynamicAttributeInfo GetSupportedAttribute(DynamicAttributeId attributeId)
        {
            attributeInfo.TryGetValue(attributeId, out IDynamicAttributeInfo supportedAttribute);
            return supportedAttribute;
        }

        /// <summary>
        /// An unknown attribute applies to no object type.
        /// </summary>
        public bool AttributeAppliesToObjectType(DynamicAttributeId attributeId, IDynamicObjectType objectType)
        {
            IDynamicAttributeInfo supportedAttribute = GetSupportedAttribute(attributeId);

            if (supportedAttribute == null)
            {
                return false;
            }

            return supportedAttribute.ApplicableObjectTypes.CanApplyToObjectType(objectType);
        }

        /// <summary>
        /// Attributes with a positive ValueCacheInterval (in milliseconds) are read through the
        /// cache; zero or negative intervals always call the get delegate.
        /// </summary>
        public virtual object GetValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            try
            {
                // Done first so an expired offline period ends and this same call already gets a
                // live value.
                GoOnlineIfOfflineTimeoutExpired();
                // Throws KeyNotFoundException for an unregistered id, which the catch below
                // converts.
                long valueCacheInterval = attributeInfo[attributeId].AttributeType.ValueCacheInterval;
                return valueCacheInterval > 0
                           ? GetValueFromCache(nativeAndDynamicObjectContext, attributeId, valueCacheInterval)
                           : GetLiveValue(nativeAndDynamicObjectContext, attributeId);
            }
            catch (KeyNotFoundException)
            {
                // An unknown id gets the "not present" message; for a registered id the
                // KeyNotFoundException came from code called underneath, such as a delegate or
                // GetObjectContextKey, and gets the "not supported" message.
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "GetValue not supported on attribute '{0}' for data connector '{1}'.", attributeId, DisplayName));
            }
        }

        private object GetValueFromCache(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, long valueCacheInterval)
        {
            // The context key comes from GetObjectContextKey, so overrides can let several objects
            // share one cached value.
            CacheKey key = new CacheKey(GetObjectContextKey(nativeAndDynamicObjectContext, attributeId), attributeId);
            cachedValues.TryGetValue(key, out CacheValue value);
            // Expiry is strict: a value cached at 1,000 ms with interval 500 is still served at
            // 1,500 ms and fetched again at 1,501 ms.
            if (value == null || value.HasCachedValueExpired(valueCacheInterval))
            {
                // The timestamp is taken after the live fetch returns, so a slow delegate doesn't
                // shorten the cache life.
                value = new CacheValue(GetLiveValue(nativeAndDynamicObjectContext, attributeId));

                // don't put offline values into the cache or we will never go back online in a timely manner
                if (!IsOffline)
                {
                    // The indexer replaces an expired entry; while offline the old expired entry
                    // is kept and the offline value is returned without caching.
                    cachedValues[key] = value;
                }
            }

            return value.Value;
        }

        private object GetLiveValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            if (IsOffline)
            {
                // Skips the get delegate entirely while offline.
                return GetOfflineValue(nativeAndDynamicObjectContext, attributeId);
            }

            // A missing id here throws KeyNotFoundException, which GetValue converts.
            object value = internalAttributeInfo[attributeId].GetValueDelegate.Invoke(nativeAndDynamicObjectContext, attributeId);
            // If the delegate itself called GoOffline, its result is discarded and the offline
            // value returned instead.
            return IsOffline
                       ? GetOfflineValue(nativeAndDynamicObjectContext, attributeId)
                       : value;
        }

        /// <summary>
        /// The data model's callback is asked first; when there is none or it returns null, the
        /// attribute's DefaultOfflineValue is used. For an unknown id that fallback throws
        /// KeyNotFoundException.
        /// </summary>
        public object GetOfflineValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            object offlineValue = null;
            if (DataModel.GetOfflineValue != null)
            {
                offlineValue = DataModel.GetOfflineValue(nativeAndDynamicObjectContext, attributeId);
            }

            return offlineValue ?? internalAttributeInfo[attributeId].DefaultOfflineValue;
        }

        /// <summary>
        /// This method enables derived classes to return a distinct object to cache values on when multiple attribute values exist on the same object.  For example,
        /// a derived class may have cached 'values' per feature, which allows the returned context object to be the feature so as to consolidate live feature lookup
        /// (computing the feature) and value lookups.</summary>
        /// <param name="nativeAndDynamicObjectContext"/>
        /// <param name="attributeId"/>.
        protected virtual object GetObjectContextKey(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            // default to simply returning the unique id of the incoming context
            return nativeAndDynamicObjectContext.UniqueId;
        }

        /// <summary>
        /// Does nothing for attributes without a positive ValueCacheInterval; an unknown id throws
        /// KeyNotFoundException from the attributeInfo lookup.
        /// </summary>
        protected void RemoveCacheValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            long valueCacheInterval = attributeInfo[attributeId].AttributeType.ValueCacheInterval;
            if (valueCacheInterval > 0)
            {
                CacheKey key = new CacheKey(GetObjectContextKey(nativeAndDynamicObjectContext, attributeId), attributeId);
                cachedValues.Remove(key);
            }
        }

        /// <summary>
        /// Stamps the value with the current time; GetValueFromCache finds it only when
        /// objectContextKey equals what GetObjectContextKey returns for that object.
        /// </summary>
        protected void AddValueToCache(object objectContextKey, DynamicAttributeId attributeId, object valueToCache)
        {
            CacheKey key = new CacheKey(objectContextKey, attributeId);
            cachedValues[key] = new CacheValue(valueToCache);
        }

        /// <summary>
        /// Returns normally for a registered id so the caller can throw its own "not supported"
        /// message.
        /// </summary>
        private void ThrowMissingAttributeExceptionIfNeeded(DynamicAttributeId attributeId)
        {
            if (GetSupportedAttribute(attributeId) == null)
            {
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "Attribute '{0}' not present in data connector '{1}'.", attributeId, DisplayName));
            }
        }

        /// <summary>
        /// Works on the given value only; no offline check and no cache are involved.
        /// </summary>
        public string ConvertValueToText(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            try
            {
                return internalAttributeInfo[attributeId].ConvertValueToTextDelegate.Invoke(nativeAndDynamicObjectContext, attributeId, value);
            }
            catch (KeyNotFoundException)
            {
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "ConvertValueToText not supported on attribute '{0}' for data connector '{1}'.", attributeId, DisplayName));
            }
        }

        /// <summary>
        /// Default converter of every AttributeWiring; null gives null, anything else its ToString.
        /// </summary>
        protected static string StandardToString(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            return value == null
                       ? null
                       : value.ToString();
        }

        /// <summary>
        /// Unboxes without a check, so a null or non-Color value throws. Uses invariant formatting,
        /// e.g. pure red gives "255, 0, 0"; alpha is not written.
        /// </summary>
        protected static string StandardColorToString(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            System.Drawing.Color asColor = (System.Drawing.Color)value;
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", asColor.R, asColor.G, asColor.B);
        }

        protected static string DateTimeToShortDateString(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            // Any non-DateTime value, null included, gives null; the date format follows the
            // current culture.
            return value is DateTime dateTimeValue ? dateTimeValue.ToShortDateString() : null;
        }

        /// <summary>
        /// A non-DataTable value throws InvalidCastException at the cast. A header line of column
        /// names is followed by one line per row, each line ending in "\n"; a table with no columns
        /// gives an empty string.
        /// </summary>
        protected static string TableToCsv(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            // See https://tools.ietf.org/html/rfc4180 for more info about the expected result.
            DataTable sourceTable = (DataTable)value;

            // A null value passes the cast and gives null rather than an empty string.
            if (sourceTable == null)
            {
                return null;
            }

            StringBuilder csv = new StringBuilder();

            // Add the columns to the csv
            for (int i = 0; i < sourceTable.Columns.Count; i++)
            {
                csv.Append(sourceTable.Columns[i].ColumnName);
                // Comma between fields, newline after the last one.
                csv.Append(i == sourceTable.Columns.Count - 1 ? "\n" : ",");
            }

            foreach (DataRow row in sourceTable.Rows)
            {
                // DBNull values format as empty fields.
                for (int i = 0; i < sourceTable.Columns.Count; i++)
                {
                    // Only the field value is escaped; column names are written as they are. A
                    // value is quoted when it contains a comma, a double quote or a carriage
                    // return. Carriage returns are kept inside the quotes.
                    string fieldValue = row[i].ToString();

                    // Replace on the value:
                    // - Newlines with spaces
                    // - Double quotes with two double quotes
                    fieldValue = fieldValue.Replace('\n', ' ');
                    // Quotes are doubled before the test below, so any value that had a quote is
                    // always wrapped, e.g. He said "hi" becomes "He said ""hi""".
                    fieldValue = fieldValue.Replace("\"", "\"\"");

                    // If we find a comma, double quote or carriage return, surround the value in quotes
                    if (fieldValue.IndexOfAny(new[] { ',', '"', '\r' }) >= 0)
                    {
                        // e.g. a,b becomes "a,b"; a value without comma, quote or carriage return
                        // is written bare.
                        fieldValue = $"\"{fieldValue}\"";
                    }

                    csv.Append(fieldValue);
                    csv.Append(i == sourceTable.Columns.Count - 1 ? "\n" : ",");
                }
            }

            return csv.ToString();
        }

        public virtual void SetValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value, int actionId)
        {
            // Validation runs outside the try, so an unknown id fails in ValidateValue with the
            // "not present" message. A value with an error is dropped silently: no exception, no
            // cache change.
            if (ValidateValue(nativeAndDynamicObjectContext, attributeId, value).HasError)
            {
                return;
            }

            try
            {
                // The cached value is removed before the set delegate runs, so the next GetValue
                // reads live even if the delegate throws.
                RemoveCacheValue(nativeAndDynamicObjectContext, attributeId);
                internalAttributeInfo[attributeId].SetValueDelegate.Invoke(nativeAndDynamicObjectContext, attributeId, value);
            }
            catch (KeyNotFoundException)
            {
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "SetValue not supported on attribute '{0}' for data connector '{1}'.", attributeId, DisplayName));
            }
        }

        public virtual DynamicValidationResult ValidateValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            try
            {
                // A wiring without a validation delegate makes every value pass with the default
                // result.
                if (internalAttributeInfo[attributeId].ValidateValueDelegate != null)
                {
                    return internalAttributeInfo[attributeId].ValidateValueDelegate.Invoke(nativeAndDynamicObjectContext, attributeId, value);
                }

                return default(DynamicValidationResult);
            }
            catch (KeyNotFoundException)
            {
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "ValidateValue not supported on attribute '{0}' for data connector '{1}'.", attributeId, DisplayName));
            }
        }

        public virtual void RevertValue(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object originalValue)
        {
            try
            {
                // Unlike SetValue, the cache is not touched here; a revert delegate can clear it,
                // e.g. by using RevertValueFromCache.
                internalAttributeInfo[attributeId].RevertValueDelegate.Invoke(nativeAndDynamicObjectContext, attributeId, originalValue);
            }
            catch (KeyNotFoundException)
            {
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
                throw new AttributeDataConnectorException(string.Format(CultureInfo.CurrentCulture, "RevertValue not supported on attribute '{0}' for data connector '{1}'.", attributeId, DisplayName));
            }
        }

        /// <summary>
        /// Yields one usage for each pair of supported attribute and applicable object type where
        /// that object type reports the attribute through GetAttribute.
        /// </summary>
        public IList<DynamicAttributeUsage> GetAttributesInUse()
        {
            List<DynamicAttributeUsage> usages = new List<DynamicAttributeUsage>();
            // This loop variable hides the attributeInfo field inside the loop.
            foreach (IDynamicAttributeInfo attributeInfo in SupportedAttributes)
            {
                foreach (IDynamicObjectType applicableObjectType in attributeInfo.ApplicableObjectTypes)
                {
                    DynamicAttributeId attributeId = attributeInfo.AttributeType.Id;
                    if (applicableObjectType.GetAttribute(attributeId) != null)
                    {
                        usages.Add(new DynamicAttributeUsage(attributeId, applicableObjectType.Id));
                    }
                }
            }

            return usages.AsReadOnly();
        }

        /// <summary>
        /// Removes duplicates through dictionary keys, e.g. usages (A,T1), (A,T2), (B,T1) give A
        /// and B; Dictionary gives no order guarantee.
        /// </summary>
        public IList<DynamicAttributeId> GetUniqueAttributesInUse()
        {
            Dictionary<DynamicAttributeId, bool> attributeMap = new Dictionary<DynamicAttributeId, bool>();
            foreach (DynamicAttributeUsage attributeUsage in GetAttributesInUse())
            {
                attributeMap[attributeUsage.AttributeId] = true;
            }

            return new List<DynamicAttributeId>(attributeMap.Keys)
                .AsReadOnly();
        }

        /// <summary>
        /// This method will be invoked when data connectors are initialized or re-initialized and allows data connectors to do things like
        /// build caches of expected data or listen for events.
        /// </summary>
        public virtual void InitializeData(ICommandOutputArgs outputArgs)
        {
            // default no-op
        }

        /// <summary>
        /// Called before the data connector is set on a CoreRecipeTransformer.  Should be used to provide the AttributeDataConnector with information
        /// it can use to trim down its supportedAttributes to match the instance of the transformer or recipe it is connecting to.
        /// </summary>
        /// <param name="records"/>
        /// <param name="outputArgs"/>.
        public virtual void InitializeSupportedAttributes(IList<AttributeSettingsRecord> records, ICommandOutputArgs outputArgs)
        {
            // default no-op
        }

        public virtual IList<object> GetPossibleEnumeratedValues(DynamicAttributeId attributeId)
        {
            try
            {
                // Returns null when the attribute has no enumeration delegate.
                return internalAttributeInfo[attributeId].GetPossibleEnumeratedValuesDelegate?.Invoke(attributeId);
            }
            catch (KeyNotFoundException)
            {
                // Throws for an unknown id; a KeyNotFoundException raised by the delegate for a
                // registered id falls through to null.
                ThrowMissingAttributeExceptionIfNeeded(attributeId);
            }

            return null;
        }

        public virtual string GetPrimaryFilePreferenceKey()
        {
            return null;
        }

        protected static string SanitizeForAttributePath(string stringToSanitize)
        {
            // Null or empty input is returned unchanged; otherwise backslashes and dots become
            // underscores, e.g. a\b.c → a_b_c.
            return string.IsNullOrEmpty(stringToSanitize)
                       ? stringToSanitize
                       : stringToSanitize.Replace('\\', '_').Replace('.', '_');
        }

        /// <summary>
        /// Matches GetValueDelegate, so it can be wired for attributes whose value is always null.
        /// </summary>
        protected static object GetValueNull(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId)
        {
            return null;
        }

        /// <summary>
        /// Per-attribute delegates and offline default; the fields are readonly, so an entry keeps
        /// what it got at registration.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private class AttributeEntry
        {
            public readonly GetValueDelegate GetValueDelegate;
            public readonly ConvertValueToTextDelegate ConvertValueToTextDelegate;
            public readonly SetValueDelegate SetValueDelegate;
            public readonly RevertValueDelegate RevertValueDelegate;
            public readonly ValidateValueDelegate ValidateValueDelegate;
            public readonly GetPossibleEnumeratedValuesDelegate GetPossibleEnumeratedValuesDelegate;
            public readonly object DefaultOfflineValue;

            public AttributeEntry(GetValueDelegate getValueDelegate, ConvertValueToTextDelegate convertValueToTextDelegate, SetValueDelegate setValueDelegate, RevertValueDelegate revertValueDelegate, ValidateValueDelegate validateValueDelegate, GetPossibleEnumeratedValuesDelegate getPossibleEnumeratedValuesDelegate, object defaultOfflineValue)
            {
                DefaultOfflineValue = defaultOfflineValue;
                RevertValueDelegate = revertValueDelegate;
                ValidateValueDelegate = validateValueDelegate;
                SetValueDelegate = setValueDelegate;
                ConvertValueToTextDelegate = convertValueToTextDelegate;
                GetValueDelegate = getValueDelegate;
                GetPossibleEnumeratedValuesDelegate = getPossibleEnumeratedValuesDelegate;
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private class CacheValue
        {
            /// <summary>
            /// Creation time in CurrentTickMilliseconds units.
            /// </summary>
            private readonly long cacheTime;

            public CacheValue(object cachedValue)
            {
                cacheTime = CurrentTickMilliseconds;
                Value = cachedValue;
            }

            public object Value { get; }

            public bool HasCachedValueExpired(long valueCacheInterval)
            {
                return (CurrentTickMilliseconds - cacheTime) > valueCacheInterval;
            }
        }

        /// <summary>
        /// Callback signatures for AttributeWiring; the static helpers above match
        /// ConvertValueToTextDelegate or GetValueDelegate so they can be assigned directly.
        /// </summary>
        protected delegate string ConvertValueToTextDelegate(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);
        protected delegate IList<object> GetPossibleEnumeratedValuesDelegate(DynamicAttributeId attributeId);
        protected delegate object GetValueDelegate(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId);
        protected delegate void RevertValueDelegate(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);
        protected delegate void SetValueDelegate(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);
        protected delegate DynamicValidationResult ValidateValueDelegate(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value);

        /// <summary>
        /// Filled by a derived class and passed to AddSupportedAttribute, which copies its values
        /// at registration.
        /// </summary>
        protected class AttributeWiring
        {
            private bool canEdit = true;
            public AttributeWiring(IDynamicAttributeType attributeType, CoreDynamicObjectTypeCollection applicableObjectTypes)
            {
                AttributeType = attributeType;
                ApplicableObjectTypes = applicableObjectTypes;
                // Set here so every attribute can be converted to text without wiring a converter.
                ConvertValueToTextDelegate = StandardToString;
            }

            public IDynamicAttributeType AttributeType { get; }

            public CoreDynamicObjectTypeCollection ApplicableObjectTypes { get; }
            public GetValueDelegate GetValueDelegate { get; set; }
            public ConvertValueToTextDelegate ConvertValueToTextDelegate { get; set; }
            public SetValueDelegate SetValueDelegate { get; set; }
            public ValidateValueDelegate ValidateValueDelegate { get; set; }
            public GetPossibleEnumeratedValuesDelegate GetPossibleEnumerationValuesDelegate { get; set; }

            /// <summary>
            /// True only when the flag is set and a revert delegate exists; a default flag of true
            /// with no revert delegate still gives false.
            /// </summary>
            public bool CanEdit
            {
                get => canEdit && RevertValueDelegate != null;
                set => canEdit = value;
            }

            public object DefaultOfflineValue { get; set; }

            public RevertValueDelegate RevertValueDelegate { get; set; }
        }

        /// <summary>
        /// Matches SetValueDelegate, so it can be wired to store the new value in the cache under
        /// the object's context key.
        /// </summary>
        protected void SetValueInCache(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            AddValueToCache(GetObjectContextKey(nativeAndDynamicObjectContext, attributeId), attributeId, value);
        }

        /// <summary>
        /// Matches RevertValueDelegate; dropping the cached entry makes the next GetValue read
        /// live.
        /// </summary>
        protected void RevertValueFromCache(IDynamicObject nativeAndDynamicObjectContext, DynamicAttributeId attributeId, object value)
        {
            RemoveCacheValue(nativeAndDynamicObjectContext, attributeId);
        }
    }
}
