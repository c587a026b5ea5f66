using System;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Note: Publishing users should not use these ids. These are internal ids, subject to change without notice.
    /// </summary>
    public static class FormatIds
    {
        /// <summary>
        /// .dae, or COLLADA format.
        /// </summary>
        public static readonly FormatId ColladaFileFormat = new FormatId(new Guid("30C8DF2D-DF25-455a-B46F-34F62956FD93"), "ColladaFileFormat");
        /// <summary>
        /// .cgx, or 3D-XML format.
        /// </summary>
        public static readonly FormatId CgxFileFormat = new FormatId(new Guid("90686081-acf6-42c7-9b92-949d081a8c1e"), "CgxFileFormat");
        /// <summary>
        /// .dwg, or Autocad drawing format.
        /// </summary>
        public static readonly FormatId DwgFileFormat = new FormatId(new Guid("C358132A-2749-4085-A0BA-48E8A7FE4189"), "DwgFileFormat");

        /// <summary>
        /// .html
        /// </summary>
        public static readonly FormatId HtmlFormat =
            new FormatId(new Guid("B28D6A30-C112-44e6-B9D1-4F8448D126C1"), "HtmlFormat");

        /// <summary>
        /// .session, or CATIA V4 session directory format.
        /// </summary>
        public static readonly FormatId CatiaV4FileFormat = new FormatId(new Guid("E8C21658-CAED-408c-B5B6-AE66BD51B94B"), "CatiaV4FileFormat");
        /// <summary>
        /// .CATProduct and .CATPart, or CATIA V5 format.
        /// </summary>
        public static readonly FormatId CatiaV5FileFormat = new FormatId(new Guid("D2859363-0DD0-4128-A4C4-09C30BD97163"), "CatiaV5FileFormat");
        /// <summary>
        /// .iges and .igs, or IGES format.
        /// </summary>
        public static readonly FormatId IgesFileFormat = new FormatId(new Guid("4FB8A104-A396-4b1f-AD42-9952F5440ABA"), "IgesFileFormat");
        /// <summary>
        /// .obj.
        /// </summary>
        public static readonly FormatId ObjFileFormat = new FormatId(new Guid("09e27a26-d50b-4402-8319-1746650eebf9"), "ObjFileFormat");
        /// <summary>
        /// .ipt and .iam, or Inventor V9 native format.
        /// </summary>
        public static readonly FormatId InventorFileFormat = new FormatId(new Guid("FADEDDCE-0251-4268-BD3C-A488408EE9D6"), "InventorFileFormat");
        /// <summary>
        /// .prt and .asm, or ProE format.
        /// </summary>
        public static readonly FormatId ProEngineerFileFormat = new FormatId(new Guid("3E424259-3C52-4ecc-A238-DF06F825A7FC"), "ProEngineerFileFormat");
        /// <summary>
        /// .sldprt and .sldasm, or SolidWorks format.
        /// </summary>
        public static readonly FormatId SolidWorksFileFormat = new FormatId(new Guid("37816406-3952-47f5-B103-77763829EEEB"), "SolidWorksFileFormat");
        /// <summary>
        /// .step and .stp, or STEP format.
        /// </summary>
        public static readonly FormatId StepFileFormat = new FormatId(new Guid("6C57E114-7666-429e-868E-200A01E9614E"), "StepFileFormat");
        /// <summary>
        /// .prt, or NX/ideas format.
        /// </summary>
        public static readonly FormatId UnigraphicsFileFormat = new FormatId(new Guid("ACCC8D7D-7F97-4450-BA01-8699381A4FB5"), "UnigraphicsFileFormat");
        /// <summary>
        /// .vda
        /// </summary>
        public static readonly FormatId VdaFileFormat = new FormatId(new Guid("DD9713CE-8B35-4b4c-8828-928B394FC1D2"), "VdaFileFormat");
        /// <summary>
        /// .jt
        /// </summary>
        public static readonly FormatId JtFileFormat = new FormatId(new Guid("BF61691D-A521-45bb-AB7D-006140EA7CCC"), "JtFileFormat");

        /// <summary>
        /// Acis, Parasolid
        /// </summary>
        public static readonly FormatId XtFileFormat = new FormatId(new Guid("9DEBDA1F-67D2-4a0d-BFEA-274AF9B7115E"), "XtFileFormat");

        /// <summary>
        /// Adobe Pdf
        /// </summary>
        public static readonly FormatId PdfFileFormat = new FormatId(new Guid("CDE4B88C-B23E-4ccf-932C-0856F398CCF8"), "PdfFileFormat");

        /// <summary>
        /// Adobe Prc
        /// </summary>
        public static readonly FormatId PrcFileFormat = new FormatId(new Guid("DEB5EF99-01C7-4a52-91F4-A6B85749DE2F"), "PrcFileFormat");

        /// <summary>
        /// Image export formats. The field name says Export while the stored name string says
        /// Image, so anything that looks a format up by its name string must use the string, not
        /// the field name.
        /// </summary>
        public static readonly FormatId JpegExportFileFormat = new FormatId(new Guid("877B7332-7E51-410b-BEAB-64D228BCA5FE"), "JpegImageFileFormat");

        /// <summary>
        /// Bitmap image export format; the name string differs from the field name as above.
        /// </summary>
        public static readonly FormatId BmpExportFileFormat = new FormatId(new Guid("01713481-7E04-4b7d-AA05-60A811CC7DB0"), "BmpImageFileFormat");

        /// <summary>
        /// GIF image export format; the name string differs from the field name as above.
        /// </summary>
        public static readonly FormatId GifExportFileFormat = new FormatId(new Guid("FBF5B96F-B3D6-4cf0-875D-E81659552361"), "GifImageFileFormat");

        /// <summary>
        /// TIFF image export format; covers both the .tif and .tiff extensions.
        /// </summary>
        public static readonly FormatId TiffExportFileFormat = new FormatId(new Guid("C49D6037-DA80-4e48-9EFF-5EF7140B847C"), "TiffImageFileFormat");

        /// <summary>
        /// PNG image export format; the name string differs from the field name as above.
        /// </summary>
        public static readonly FormatId PngExportFileFormat = new FormatId(new Guid("B245D4D1-2797-4696-AC76-19033CEF56C7"), "PngImageFileFormat");

        /// <summary>
        /// Advanced ProEngineer format, separate from ProEngineerFileFormat and listed in
        /// FormatInfo.AdvancedFormats.
        /// </summary>
        public static readonly FormatId ProEngineerAdvancedFileFormat = new FormatId(new Guid("0BB9F913-FB75-4f35-9C8E-E67D4C54115F"), "ProEngineerAdvancedFileFormat");

        /// <summary>
        /// .3dxml
        /// </summary>
        public static readonly FormatId Dassault3dXmlFileFormat =
            new FormatId(new Guid("01BE9906-CA7B-11e0-86F8-E9324824019B"), "Dassault3dXmlFileFormat");

        /// <summary>
        /// .csv format.
        /// </summary>
        public static readonly FormatId CsvFileFormat = new FormatId(new Guid("56A2CE79-0825-42cc-8D65-74B690245D48"), "CsvFileFormat");

        /// <summary>
        /// Advanced NX format, listed in FormatInfo.AdvancedFormats.
        /// </summary>
        public static readonly FormatId NXAdvancedFileFormat = new FormatId(new Guid("971DD00D-75DE-460b-B746-2DA91474655C"), "NXAdvancedFileFormat");

        /// <summary>
        /// Advanced SolidWorks format, separate from SolidWorksFileFormat and listed in
        /// FormatInfo.AdvancedFormats.
        /// </summary>
        public static readonly FormatId SolidWorksAdvancedFileFormat = new FormatId(new Guid("D872E14E-27CB-40df-9AE9-4549DC703CB5"), "SolidWorksAdvancedFileFormat");

        /// <summary>
        /// CATIA integration format, listed in FormatInfo.AdvancedFormats next to
        /// CatiaV5FileFormat.
        /// </summary>
        public static readonly FormatId CatiaIntegrationFormat = new FormatId(new Guid("a021da83-983b-4f49-b875-eb1ae4006dea"), "CatiaIntegrationFormat");

        /// <summary>
        /// .WMV
        /// </summary>
        public static readonly FormatId WmvFileFormat = new FormatId(new Guid("B14D8184-A66F-46C5-8AE4-3B87559BEF91"), "WmvFormat");

        /// <summary>
        /// Excel format; the matching extensions are Xlsx, Xlsm and Xls.
        /// </summary>
        public static readonly FormatId ExcelFormat = new FormatId(new Guid("2305092f-48f2-444d-9695-708a7d992d3a"), "ExcelFormat");

        /// <summary>
        /// Word format.
        /// </summary>
        public static readonly FormatId MsWordFormat = new FormatId(new Guid("072d4395-172b-4cba-be32-6947c2c1faa0"), "MsWordFormat");

        /// <summary>
        /// Advanced Inventor format, separate from InventorFileFormat and listed in
        /// FormatInfo.AdvancedFormats.
        /// </summary>
        public static readonly FormatId InventorAdvancedFileFormat = new FormatId(new Guid("04885BB9-7DD8-4179-ABF5-B620AE199EAD"), "InventorAdvancedFileFormat");

        /// <summary>
        /// MBE web client export format.
        /// </summary>
        public static readonly FormatId MBEWebFormat = new FormatId(new Guid("1AFAD9FA-BB17-491F-9D49-2E14EA7B07F3"), "MBEWebFormat");

        /// <summary>
        /// Exports Pdf files for 2D-only models.
        /// </summary>
        public static readonly FormatId Pdf2dFileFormat = new FormatId(new Guid("8E33D5C2-81B7-49CD-AB9F-11F60B4DB6B9"), "Pdf2dFileFormat");

        /// <summary>
        /// .xml format. Its name string is "XmlFormat" while the field is XmlFileFormat; it is a
        /// separate id from CoreXmlFormatId.
        /// </summary>
        public static readonly FormatId XmlFileFormat =
            new FormatId(new Guid("a093d6a4-9a9d-4a2a-a13d-65dba33e6d1d"), "XmlFormat");

        /// <summary>
        /// Image import format; listed in FormatInfo.FormatsThatSupportMultipleFiles, so it may
        /// save more than one output file.
        /// </summary>
        public static readonly FormatId ImageImportFileFormat =
            new FormatId(new Guid("0A79A5E9-AB2B-4361-B61E-1143806B4A12"), "ImageImportFormat");

        /// <summary>
        /// Generic file import format; also listed as one that may save more than one output file.
        /// </summary>
        public static readonly FormatId GenericFileImportFileFormat =
            new FormatId(new Guid("81dd1282-891b-427a-84b6-6e71b8a375ee"), "GenericFileImportFileFormat");

        /// <summary>
        /// Core XML format, a separate id from XmlFileFormat even though both are XML.
        /// </summary>
        public static readonly FormatId CoreXmlFormatId =
            new FormatId(new Guid("7110583d-543d-4a20-8528-cf8c61977498"), "CoreXmlFormat");

        /// <summary>
        /// .stp and .step
        /// </summary>
        public static readonly FormatId SpatialStepFormat =
            new FormatId(new Guid("933C8300-9F4D-11F0-93FB-3EFA18F7A701"), "SpatialStepFormat");
    }
}
