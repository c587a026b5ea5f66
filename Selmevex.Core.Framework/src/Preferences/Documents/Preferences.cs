/*
 * Loads preference entries from the preferences file into a key-to-value dictionary.
 * PreferencesUtility is one shared instance. It reads the file through a file connector and an XML
 * format as a PreferenceEntry array, builds a Preferences document from it, and keeps that
 * document until the preferences file path changes. Preferences keeps the first value for each key
 * and hands out new entry copies on request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.Framework.Utility.Extensions;

namespace Selmevex.Core.Framework.Preferences.Documents {
    public class Preferences : CoreDatabaseDocument, IPreferences {
        private readonly Dictionary<string, object> preferences = new Dictionary<string, object>();

        /// <summary>
        /// Each entry is cast to PreferenceEntry. When a key repeats, the first value wins and
        /// later ones are dropped, and a null list gives an empty document.
        /// </summary>
        public Preferences(IEnumerable<IPreferenceEntry> preferenceEntries) {
            if (preferenceEntries != null) {
                foreach (PreferenceEntry entry in preferenceEntries) {
                    if (!preferences.ContainsKey(entry.Key)) {
                        preferences.Add(entry.Key, entry.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Each call builds new entry objects, so setting Key or Value on them does not change the
        /// stored preferences.
        /// </summary>
        public IPreferenceEntry[] PreferenceEntries => preferences.Keys.Select(key => new {key, value = preferences[key]}).Select(a => new PreferenceEntry() { Key = a.key, Value = a.value }).Cast<IPreferenceEntry>().ToArray();

        public override Guid Id { get; set; }

        public object GetPreference(string key) {
            return preferences.GetValueOrDefault(key);
        }
    }

    public class PreferencesUtility {
        private Preferences preferenceDocument;
        private string lastFileRead;
        /// <summary>
        /// Extra types handed to the XML format alongside the PreferenceEntry array root.
        /// </summary>
        private readonly Type[] supportedTypes = { typeof(PreferenceEntry), typeof(LoggingPolicyEntry), typeof(string), typeof(long), typeof(int), typeof(uint) };
        private readonly Type preferenceEntryArrayType = typeof(PreferenceEntry[]);

        public static PreferencesUtility Instance { get; } = new PreferencesUtility();

        private PreferencesUtility() {}

        public IPreferences GetPreferences() {
            string filePath = CoreFileUtility.GetPreferencesFile();
            // The cached document is tied to the file path, so a different path clears it and
            // forces a new read.
            if (filePath != lastFileRead) {
                preferenceDocument = null;
                lastFileRead = filePath;
            }

            if (preferenceDocument == null) {
                var format = new CoreXmlFormat(preferenceEntryArrayType, supportedTypes);
                IDataConnector connector = new CoreFileConnector();
                try {
                    connector.FilePath = filePath;
                    connector.ReadStream();
                    var entries = (PreferenceEntry[])format.RetrieveDocument(connector, out _);
                    preferenceDocument = new Preferences(entries);
                } catch (Exception ex) {
                    LoggingDocument.Instance.Log(LoggingLevel.Error, "preferences", string.Format(CultureInfo.InvariantCulture, "exception trying to load preferences{0}", ex));
                } finally {
                    // Runs whether or not reading failed, and closes any stream the connector
                    // opened.
                    if (connector.DataStream != null) {
                        connector.DataStream.Close();
                    }
                }
            }

            // A failed read leaves an empty document, which is cached as well, so the file is not
            // read again until the path changes.
            if (preferenceDocument == null) {
                preferenceDocument = new Preferences(null);
            }

            return preferenceDocument;
        }
    }
}
