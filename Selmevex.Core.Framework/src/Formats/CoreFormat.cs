/*
 * Base for file formats. A derived class supplies the id, the license bits, the file extensions
 * and the name. The base decides whether a file can be imported or exported by combining a
 * group-type flag, a license check on the read or write bit, wildcard matching on the extensions,
 * and an overridable final check. The document save, retrieve and delete methods throw
 * NotImplementedException unless overridden. Preference objects come from protected factories that
 * return null by default.
 */
using System;
using System.Collections;
using System.Linq;
using Selmevex.Core.Framework.Connectors;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
    public abstract class CoreFormat : IFormat
    {
        public bool SupportsMultipleFiles()
        {
            // Multi-file support depends on whether Id is in a shared list, not on an override.
            return FormatInfo.FormatsThatSupportMultipleFiles.Contains(Id);
        }

        public abstract FormatId Id { get; }

        public virtual string[] GetImportSupportedFileExtensions()
        {
            // This throws rather than returning an empty array, so CanHandleImportFile throws for
            // a licensed import format that does not override it.
            throw new Exception("Must be implemented by derived class");
        }

        public virtual string[] GetExportSupportedFileExtensions()
        {
            throw new Exception("Must be implemented by derived class");
        }

        public virtual string GetPopularName()
        {
            throw new Exception("Must be implemented by derived class");
        }

        public virtual uint GetFormatGroupType()
        {
            // 2 has neither bit 8 nor bit 16 set (2 & 8 = 0, 2 & 16 = 0). A format that keeps this
            // default is therefore neither importable nor exportable, and CanHandle* return false
            // before looking at extensions.
            return 2u;
        }

        public abstract int ReadBit { get; }

        public abstract int WriteBit { get; }

        public virtual bool ReadLicensed => CoreLicenseManager.AreBitsEnabled(ReadBit);

        public virtual bool WriteLicensed => CoreLicenseManager.AreBitsEnabled(WriteBit);

        /// <summary>
        /// Each read calls the factory again, so repeated reads need not return the same object;
        /// the result is null unless the factory is overridden.
        /// </summary>
        public ICoreApplicationSettings ImportPreferences => CreateImportPreferences();

        public ICoreApplicationSettings ExportPreferences => CreateExportPreferences();

        public virtual bool PerformMinimalRead
        {
            get => false;

            // Setting the property throws unless a derived class overrides it.
            set => throw new NotImplementedException();
        }

        protected virtual ICoreApplicationSettings CreateImportPreferences()
        {
            return null;
        }

        protected virtual ICoreApplicationSettings CreateExportPreferences()
        {
            return null;
        }

        public virtual bool SaveDocument(object document, IDataConnector dataConnector, ProgressTracker progressTracker)
        {
            throw new NotImplementedException();
        }

        public virtual void RetrieveDocument(IDocument document, IDataConnector dataConnector)
        {
            throw new NotImplementedException();
        }

        public virtual object RetrieveDocument(IDataConnector dataConnector, out string errorMessage)
        {
            throw new NotImplementedException();
        }

        public virtual IDocument RetrieveDocument(Hashtable filters, IDataConnector dataConnector)
        {
            throw new NotImplementedException();
        }

        public virtual ArrayList RetrieveDocuments(Hashtable filters, IDataConnector dataConnector)
        {
            throw new NotImplementedException();
        }

        public virtual bool DeleteDocument(IDocument document, IDataConnector dataConnector)
        {
            throw new NotImplementedException();
        }

        public bool CanHandleImportFile(string fileName)
        {
            // The license is checked first, so an unlicensed format never calls
            // GetImportSupportedFileExtensions.
            if (!IsLicensedImportFormat)
            {
                return false;
            }

            foreach (var supportedFileExtension in GetImportSupportedFileExtensions())
            {
                // An extension ".stp" becomes the pattern "*.stp", which is matched against the
                // whole file name.
                var wildcardPattern = "*" + supportedFileExtension;
                if (CoreFileUtility.FileNameMatchesWildcardPattern(fileName, wildcardPattern))
                {
                    // The first matching extension decides: the hook's answer is returned without
                    // trying the remaining extensions.
                    return OnCanHandleImportFile(fileName);
                }
            }

            // Reached when no extension matches, including when the extension array is empty.
            return false;
        }

        public bool CanHandleExportFile(string fileName)
        {
            if (!IsLicensedExportFormat)
            {
                return false;
            }

            foreach (var supportedFileExtension in GetExportSupportedFileExtensions())
            {
                var wildcardPattern = "*" + supportedFileExtension;
                if (CoreFileUtility.FileNameMatchesWildcardPattern(fileName, wildcardPattern))
                {
                    return OnCanHandleExportFile(fileName);
                }
            }

            return false;
        }

        /// <summary>
        /// With a group type of 24 (8 | 16), both the import and export bits are set, so the answer
        /// then depends only on ReadLicensed or WriteLicensed.
        /// </summary>
        public bool IsLicensedImportFormat => ((GetFormatGroupType() & 8u) != 0) && ReadLicensed;

        public bool IsLicensedExportFormat => ((GetFormatGroupType() & 16u) != 0) && WriteLicensed;

        /// <summary>
        /// The default accepts every file whose extension matched; override to inspect the file
        /// further.
        /// </summary>
        protected virtual bool OnCanHandleImportFile(string fileName)
        {
            return true;
        }

        protected virtual bool OnCanHandleExportFile(string fileName)
        {
            return true;
        }
    }
}
