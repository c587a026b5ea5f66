// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// A workbook held by a ClosedXML <see cref="XLWorkbook"/>.
    /// </summary>
    public sealed class ExcelFile
    {
        private ExcelFile(XLWorkbook workbook)
        {
            Workbook = workbook;
            Worksheets = new ExcelWorksheetCollection(this);
        }

        internal XLWorkbook Workbook { get; }

        public ExcelWorksheetCollection Worksheets { get; }

        /// <summary>
        /// Opens an .xlsx or .xlsm workbook with ClosedXML.
        /// </summary>
        public static ExcelFile Load(string path)
        {
            return new ExcelFile(new XLWorkbook(path));
        }

        /// <summary>
        /// Reads a CSV file into a new workbook with one worksheet, "Sheet1".
        /// </summary>
        public static ExcelFile Load(string path, CsvLoadOptions options)
        {
            var workbook = new XLWorkbook();
            CsvReader.Read(path, options, workbook.AddWorksheet("Sheet1"));
            return new ExcelFile(workbook);
        }

        /// <summary>
        /// Writes the workbook as .xlsx (or .xlsm) with ClosedXML.
        /// </summary>
        public void Save(string path)
        {
            Workbook.SaveAs(path);
        }
    }

    public sealed class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelFile file;

        internal ExcelWorksheetCollection(ExcelFile file)
        {
            this.file = file;
        }

        public int Count => file.Workbook.Worksheets.Count;

        /// <summary>
        /// The worksheet with that name, or null when the workbook has none.
        /// </summary>
        public ExcelWorksheet this[string name] =>
            file.Workbook.Worksheets.TryGetWorksheet(name, out var worksheet) ? new ExcelWorksheet(file, worksheet) : null;

        public IEnumerator<ExcelWorksheet> GetEnumerator()
        {
            return file.Workbook.Worksheets.Select(worksheet => new ExcelWorksheet(file, worksheet)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
