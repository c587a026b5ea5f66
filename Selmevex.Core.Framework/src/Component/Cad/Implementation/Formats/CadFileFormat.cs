/*
 * The shared base of the CAD file formats. The public read and write calls build import or export
 * preferences, overlay the stored named options on them, and pass everything to the overridable
 * OnReadDocument or OnWriteDocument, whose defaults fail. SetNamedOptions must run before a read
 * or write for its options to apply. It stores the dictionary and also pushes the known keys into
 * the import and export option objects. The remaining members convert between action options and
 * application settings through PreferenceOptionMapper without touching the stored state.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Base of the CAD file formats. ReadDocument and WriteDocument hand the file to the format's
    /// OnReadDocument and OnWriteDocument, together with the format's preferences as set from the
    /// action's named options; each format checks its own licence there.
    /// </summary>
    public abstract class CadFileFormat : CoreFormat, ICadFileFormat
    {
        /// <summary>
        /// Replaced, not merged, by each SetNamedOptions call, and read by every later read or
        /// write.
        /// </summary>
        private ListDictionary namedOptions = new ListDictionary();
        /// <summary>
        /// One instance for the object's life, so settings made through SetNamedOptions stay until
        /// they are set again.
        /// </summary>
        private readonly ImportOptions importOptions = new ImportOptions();
        private readonly ExportOptions exportOptions = new ExportOptions();

        /// <summary>
        /// Import only, unless a format says otherwise.
        /// </summary>
        public override uint GetFormatGroupType()
        {
            return 8u;
        }

        public IOutputArgs ReadDocument(string inFileName, ref ICadDocument cadDocument, int importActionId, ProgressTracker progressTracker)
        {
            // A null document is replaced with a new one, which the ref parameter hands back to
            // the caller.
            if (cadDocument == null)
                cadDocument = new CadDocument();
            // The preferences arrive with the named options already applied; if
            // CreateImportPreferences gives null, null is passed on.
            return OnReadDocument(inFileName, cadDocument, importActionId, GetPreferencesWithNamedOptions(CreateImportPreferences()), progressTracker);
        }

        public IOutputArgs WriteDocument(string inFileName, ICadDocument cadDocument, int exportActionId, ProgressTracker progressTracker)
        {
            // The document id the format reports is discarded.
            return WriteDocument(inFileName, cadDocument, exportActionId, progressTracker, out _);
        }

        public IOutputArgs WriteDocument(string fileName, ICadDocument cadDocument, int exportActionId, ProgressTracker progressTracker, out string documentId)
        {
            return OnWriteDocument(fileName, cadDocument, GetPreferencesWithNamedOptions(CreateExportPreferences()), exportActionId, progressTracker, out documentId);
        }

        protected virtual IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            // A format that imports overrides this; the default fails with a message naming the
            // format.
            return CoreOutputArgs.Fail(string.Format(CultureInfo.InvariantCulture, "The {0} format cannot import files.", GetPopularName()));
        }

        protected virtual IOutputArgs OnWriteDocument(string inFileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId, ProgressTracker progressTracker, out string documentId)
        {
            // documentId must be assigned on every path, so the default sets it to null.
            documentId = null;
            return CoreOutputArgs.Fail(string.Format(CultureInfo.InvariantCulture, "The {0} format cannot export files.", GetPopularName()));
        }

        private ICoreApplicationSettings GetPreferencesWithNamedOptions(ICoreApplicationSettings preferences)
        {
            // Null preferences, or no stored options, leave the value as it came.
            if (preferences != null && namedOptions.Count > 0)
                PreferenceOptionMapper.SetPreferencesFromOptions(namedOptions, preferences);
            return preferences;
        }

        /// <summary>
        /// Keeps the action's options, by preference key, for the next read or write, and sets the
        /// ones the import and export options of every format carry on GetImportOptions() and
        /// GetExportOptions(). A value that does not fit its option fails the result.
        /// </summary>
        public virtual IOutputArgs SetNamedOptions(ListDictionary optionSettings)
        {
            // The options are stored before any is checked, so they apply to later reads and
            // writes even when this call fails.
            namedOptions = optionSettings ?? new ListDictionary();
            // The virtual getters are used so that a format keeping its own option objects has
            // those set.
            ImportOptions import = GetImportOptions();
            ExportOptions export = GetExportOptions();
            try
            {
                // Keys are applied in this order. The first bad value ends the call, leaving
                // earlier options set and later ones unchanged.
                SetOption<EScope>("Selmevex.Core.CadAdapter.Import.PmiScope", value => import.ImportPmiScope = value);
                SetOption<EScope>("Selmevex.Core.CadAdapter.Import.AttributesScope", value => import.ImportAttributesScope = value);
                SetOption<EScope>("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope", value => import.ImportSupplementalGeometryScope = value);
                SetOption<bool>("Selmevex.Core.CadAdapter.Import.RepairMeshData", value => import.RepairMeshData = value);
                SetOption<bool>("Selmevex.Core.CadAdapter.Import.DifferentiateMeshFacesByFeature", value => import.DifferentiateMeshFacesByFeature = value);
                SetOption<bool>("Selmevex.Core.CadAdapter.Import.ExpandAssembliesToTree", value => import.ExpandAssembliesToTree = value);
                SetOption<double>("Selmevex.Core.CadAdapter.Import.ChordHeight", value => import.MeshChordHeightInMm = value);
                SetOption<double>("Selmevex.Core.CadAdapter.Import.AngleTolerance", value => import.MeshAngleTolerance = value);
                SetOption<bool>("Selmevex.Core.CadAdapter.Export.ConcealNames", value => export.ConcealNames = value);
            }
            catch (FormatException e)
            {
                return CoreOutputArgs.Fail(e.Message);
            }
            return CoreOutputArgs.Succeed();
        }

        /// <summary>
        /// Sets the option from the named option of the key, when there is one: a value of the
        /// option's type, or text (an enum member's name).
        /// </summary>
        private void SetOption<T>(string key, Action<T> set)
        {
            // ListDictionary returns null for a missing key, so a missing key and a null value
            // both leave the option unchanged.
            object value = namedOptions[key];
            if (value == null)
                return;
            // Enums take a member name through Enum.Parse or a number through Enum.ToObject. Other
            // types convert with the invariant culture, so "0.05" gives 0.05 for ChordHeight
            // whatever the user's locale.
            try
            {
                set((T)(typeof(T).IsEnum ? (value is string text ? Enum.Parse(typeof(T), text) : Enum.ToObject(typeof(T), value)) : Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                // Trace: "abc" for ChordHeight throws FormatException, rethrown as
                // "Selmevex.Core.CadAdapter.Import.ChordHeight has bad setting: ..." with the
                // cause kept. Exception types outside the filter pass through unchanged.
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "{0} has bad setting: {1}", key, e.Message), e);
            }
        }

        protected bool IsOptionPresent(string key)
        {
            // True for a key that is present even with a null value, which SetOption treats as
            // absent.
            return namedOptions.Contains(key);
        }

        public virtual ImportOptions GetImportOptions()
        {
            return importOptions;
        }

        public virtual ExportOptions GetExportOptions()
        {
            return exportOptions;
        }

        public virtual bool IsReadyForUse()
        {
            // A format with extra needs overrides this; the base is always ready.
            return true;
        }

        /// <summary>
        /// Options the format worked out while reading, to be stored back in the action.
        /// </summary>
        public ICommandOptions OptionsToCopyBackToCommandArgs { get; protected set; }

        #region IImportExportOptionProvider

        public void SetImportOptionsFromApplicationSettings(IArgsWithOptions importArgs, ICoreApplicationSettings applicationSettings)
        {
            // These adapters only call PreferenceOptionMapper and leave the stored named options
            // alone.
            PreferenceOptionMapper.SetOptionsFromPreferences(importArgs, applicationSettings);
        }

        public void SetExportOptionsFromApplicationSettings(IArgsWithOptions exportArgs, ICoreApplicationSettings applicationSettings)
        {
            PreferenceOptionMapper.SetOptionsFromPreferences(exportArgs, applicationSettings);
        }

        public ICoreApplicationSettings GetApplicationSettingsFromImportOptions(IArgsWithOptions importArgs)
        {
            ICoreApplicationSettings preferences = CreateImportPreferences();
            // Returns null when the format creates no import preferences.
            if (preferences != null)
                PreferenceOptionMapper.SetPreferencesFromOptions(importArgs, preferences);
            return preferences;
        }

        public ICoreApplicationSettings GetApplicationSettingsFromExportOptions(IArgsWithOptions exportArgs)
        {
            ICoreApplicationSettings preferences = CreateExportPreferences();
            if (preferences != null)
                PreferenceOptionMapper.SetPreferencesFromOptions(exportArgs, preferences);
            return preferences;
        }

        #endregion
    }
}
