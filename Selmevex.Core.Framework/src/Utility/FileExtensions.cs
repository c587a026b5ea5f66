using System;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Provides constants for file extensions.
    /// </summary>
    public static class FileExtensions
    {
        #region Publishing (input or output) extensions

        /// <summary>
        /// .dae, the collada published file extension.
        /// </summary>
        public const string Collada = ".dae";
        /// <summary>
        /// .dwg, the autocad published file extension.
        /// </summary>
        public const string AutocadDwg = ".dwg";

        #endregion

        #region Core native file extensions

        /// <summary>
        /// .cax, the core native automation file extension.
        /// </summary>
        public const string SelmevexCoreAutomation = ".cax";
        /// <summary>
        /// .cgx, the core native geometry file extension.
        /// </summary>
        public const string SelmevexCoreGeometry = ".cgx";
        /// <summary>
        /// .cpx, the core native project (Workstation) file extension.
        /// </summary>
        public const string SelmevexCoreProject = ".cpx";

        #endregion

        #region Native supported types

        /// <summary>
        /// .step
        /// </summary>
        public const string StepLong = ".step";
        /// <summary>
        /// .stp
        /// </summary>
        public const string StepShort = ".stp";
        /// <summary>
        /// .iges
        /// </summary>
        public const string IgesLong = ".iges";
        /// <summary>
        /// igs
        /// </summary>
        public const string IgesShort = ".igs";
        /// <summary>
        /// catiav4session
        /// </summary>
        public const string CatiaV4Session = ".session";
        /// <summary>
        /// catiav4exp
        /// </summary>
        public const string CatiaV4Exp = ".exp";
        /// <summary>
        /// .model. actually unusable since this is the same extension that moldflow and film files have.
        /// </summary>
        public const string CatiaV4Model = ".model"; // actually unusable since this is the same extension that moldflow and film files have.
        /// <summary>
        /// catiav5product
        /// </summary>
        public const string CatiaV5Product = ".catproduct";
        /// <summary>
        /// catiav5part
        /// </summary>
        public const string CatiaV5Part = ".catpart";
        /// <summary>
        /// catiav5shape
        /// </summary>
        public const string CatiaV5Shape = ".catshape";
        /// <summary>
        /// catiav5cgr
        /// </summary>
        public const string CatiaV5Cgr= ".cgr";
        /// <summary>
        /// proengineerass
        /// </summary>
        public const string ProEngineerAsm = ".asm";
        /// <summary>
        /// proengineerxas
        /// </summary>
        public const string ProEngineerXas = ".xas";
        /// <summary>
        /// proengineerxpr
        /// </summary>
        public const string ProEngineerXpr = ".xpr";
        /// <summary>
        /// .vda.
        /// </summary>
        public const string Vda = ".vda";
        /// <summary>
        /// unigraphicsprt. NOTE: CAD_EXPORT ONLY.
        /// </summary> 
        public const string Prt = ".prt";
        /// <summary>
        /// solidworksprt
        /// </summary>
        public const string SolidWorksPrt = ".sldprt";
        /// <summary>
        /// solidworksasm
        /// </summary>
        public const string SolidWorksAsm = ".sldasm";
        /// <summary>
        /// Acis sat.
        /// </summary>
        public const string AcisSat = ".sat";
        /// <summary>
        /// Parasolid text transmit file, short extension.
        /// </summary>
        public const string ParasolidTextShort = ".x_t";
        /// <summary>
        /// Parasolid binary transmit file, short extension.
        /// </summary>
        public const string ParasolidBinaryShort = ".x_b";
        /// <summary>
        /// Parasolid text transmit file, long extension.
        /// </summary>
        public const string ParasolidTextLong = ".xmt_txt";
        /// <summary>
        /// Parasolid binary transmit file, long extension.
        /// </summary>
        public const string ParasolidBinaryLong = ".xmt_bin";
        /// <summary>
        /// Inventor part.
        /// </summary>
        public const string InventorIpt = ".ipt";
        /// <summary>
        /// Inventor Assembly.
        /// </summary>
        public const string InventorIam = ".iam";
        /// <summary>
        /// HOOPS stream file
        /// </summary>
        public const string Hsf = ".hsf";
        /// <summary>
        /// HOOPS stream compressed file
        /// </summary>
        public const string Hsx = ".hsx";
        /// <summary>
        /// Adobe PRC
        /// </summary>
        public const string AdobePrc = ".prc";
        /// <summary>
        /// Adobe PDF
        /// </summary>
        public const string AdobePdf = ".pdf";
        /// <summary>
        /// Siemens-PLM JT
        /// </summary>
        public const string JtOpen = ".jt";
        /// <summary>
        /// .html
        /// </summary>
        public const string Html = ".html";
        /// <summary>
        /// .htm, the short form of the HTML extension; Check matches it separately from Html
        /// because ".html" does not end in ".htm".
        /// </summary>
        public const string Htm = ".htm";
        /// <summary>
        /// .jpeg, the long form of the JPEG extension.
        /// </summary>
        public const string JPEG = ".jpeg";

        /// <summary>
        /// .jpg, the short form of the JPEG extension; a caller accepting JPEG files checks both
        /// this and JPEG.
        /// </summary>
        public const string JPG = ".jpg";

        /// <summary>
        /// .bmp, Windows bitmap.
        /// </summary>
        public const string BMP = ".bmp";

        /// <summary>
        /// .gif, Graphics Interchange Format.
        /// </summary>
        public const string GIF = ".gif";

        /// <summary>
        /// .tiff, the long form of the TIFF extension.
        /// </summary>
        public const string TIFF = ".tiff";

        /// <summary>
        /// .tif, the short form of the TIFF extension; ".tiff" does not end in ".tif", so both must
        /// be checked.
        /// </summary>
        public const string TIF = ".tif";

        /// <summary>
        /// Portable network graphics
        /// </summary>
        public const string PNG = ".png";

        /// <summary>
        /// Dassault 3DXML
        /// </summary>
        public const string Ds3dXml = ".3dxml";

        /// <summary>
        /// .csv, comma-separated values.
        /// </summary>
        public const string Csv = ".csv";

        /// <summary>
        /// Windows metafile
        /// </summary>
        public const string Wmf = ".wmf";

        /// <summary>
        /// .emf, enhanced Windows metafile.
        /// </summary>
        public const string Emf = ".emf";

        /// <summary>
        /// Windows media video file
        /// </summary>
        public const string Wmv = ".wmv";

        /// <summary>
        /// .xlsx, Excel workbook.
        /// </summary>
        public const string Xlsx = ".xlsx";

        /// <summary>
        /// .xlsm, Excel workbook with macros.
        /// </summary>
        public const string Xlsm = ".xlsm";

        /// <summary>
        /// .xls, older Excel binary workbook.
        /// </summary>
        public const string Xls = ".xls";

        /// <summary>
        /// .xml, the generic XML extension; Ds3dXml ends in "xml" but not in ".xml", so Check keeps
        /// the two apart.
        /// </summary>
        public const string Xml = ".xml";

        /// <summary>
        /// Case-insensitive wildcard string, useful so that all types of files won't be filtered out in the OpenFileDialog.
        /// </summary>
        public const string Wildcard = @".*";
        #endregion

        #region helper methods

        /// <summary>
        /// Determines whether the given filename (including the path) ends in the given extension.
        /// </summary>
        /// <param name="filename">The full path name of the file.</param>
        /// <param name="extension">The expected extension.</param>
        /// <returns>true if filename ends with extension, not case sensitive.</returns>
        public static bool Check(string filename, string extension)
        {
            // Only filename is guarded; a null extension is passed on to EndsWith unchecked.
            if (filename == null)
            {
                // Uses the string parameter name so the exception reports which argument was null.
                throw new ArgumentNullException("filename");
            }

            // Ordinal comparison with case ignored, so "PART.CATPart" matches ".catpart". The test
            // is a plain suffix match, so the argument need not be a real path and the leading dot
            // in extension matters: "a.stp" matches ".stp", and "a.xstp" does not.
            return filename.EndsWith(extension, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
