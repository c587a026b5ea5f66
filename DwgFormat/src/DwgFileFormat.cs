/*
 * Reads AutoCAD drawings into a CAD document. OnReadDocument returns a failed result unless the
 * read licence is held, then passes to ReadDwgDocument. ReadDwgDocument hands the file to a new
 * DwgImport with this format's one options object and turns any exception into a failed result.
 */
using System;
using System.Runtime.CompilerServices;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

[assembly: InternalsVisibleTo("Selmevex.Tests")]

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Imports AutoCAD drawings (.dwg) through DwgImport and the drawing library.
    /// </summary>
    public class DwgFileFormat : CadFileFormat
    {
        private readonly DwgImportOptions importOptions = new DwgImportOptions();

        public override FormatId Id => FormatIds.DwgFileFormat;

        public override string GetPopularName()
        {
            return "DWG";
        }

        public sealed override int ReadBit => 56;

        public sealed override int WriteBit => 56;

        public override string[] GetImportSupportedFileExtensions()
        {
            return new[] { FileExtensions.AutocadDwg };
        }

        public override ImportOptions GetImportOptions()
        {
            // This returns the field itself, so changes the caller makes to these options apply to
            // later reads through this format instance.
            return importOptions;
        }

        protected override IOutputArgs OnReadDocument(
            string fileName,
            ICadDocument cadDocument,
            int importActionId,
            ICoreApplicationSettings importPreferences,
            ProgressTracker progressTracker)
        {
            if (!ReadLicensed)
            {
                // The refusal is returned as a failed result rather than thrown.
                return CoreOutputArgs.Fail("Required license to read DWG files could not be obtained.");
            }

            // ReadDwgDocument is internal and visible to the test assembly, so tests can call it
            // without the licence check.
            return ReadDwgDocument(fileName, cadDocument, importActionId);
        }

        /// <summary>
        /// The read behind the licence check: an exception from the library or the import becomes
        /// a failed result.
        /// </summary>
        internal IOutputArgs ReadDwgDocument(string fileName, ICadDocument cadDocument, int importActionId)
        {
            try
            {
                // Each read gets its own DwgImport, so no instance state carries over from one
                // file to the next.
                return new DwgImport().ReadDwgDocument(fileName, cadDocument, importOptions, importActionId);
            }
            catch (Exception e)
            {
                string message = "Error importing from DWG:  " + e.Message + " " + e.StackTrace;
                // Only one level of inner exception is added; any deeper ones are dropped from the
                // message.
                if (e.InnerException != null)
                {
                    message += "\n\nInner Exception:  " + e.InnerException.Message + " " + e.InnerException.StackTrace;
                }
                return CoreOutputArgs.Fail(message);
            }
        }
    }
}
