/*
 * Checks the framework's table readers: Csv.ReadCsvFile on quoted, escaped and ="..." fields;
 * CsvLite's split and escape of a single line; and ExcelClientHelpers.GetDataTable on a ClosedXML
 * workbook, once with a skipped title row and once with a worksheet name that is absent. Each file
 * is written into a TestFolder, then read back and checked cell by cell.
 */
using System.Data;
using ClosedXML.Excel;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Tests.Framework
{
    public class CsvAndExcelTests
    {
        [Fact]
        public void ACsvFileIsReadIntoATableWithItsHeaderRow()
        {
            using (var folder = new TestFolder())
            {
                // Row one keeps the leading zeros of 007 and a comma inside quotes. Row two has
                // doubled quotes inside a quoted field and an ="00123" value, and the trailing
                // comma leaves Note empty.
                string file = folder.Write("parts.csv", "Name,Qty,Note\nBolt,007,\"M8, zinc\"\n\"Nut \"\"A\"\"\",=\"00123\",\n");

                DataTable table = Csv.ReadCsvFile(file, CsvDelimiter.Comma, true, 0, true, out string error);

                Assert.Null(error);
                Assert.Equal(new[] { "Name", "Qty", "Note" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
                // The header row becomes the column names and is not counted as a data row.
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("007", table.Rows[0]["Qty"]);
                Assert.Equal("M8, zinc", table.Rows[0]["Note"]);
                Assert.Equal("Nut \"A\"", table.Rows[1]["Name"]);
                // The ="00123" form comes back as the bare text 00123, with its zeros kept.
                Assert.Equal("00123", table.Rows[1]["Qty"]);
            }
        }

        [Fact]
        public void CsvLiteSplitsAQuotedLineAndEscapesItBack()
        {
            string[] fields = CsvLite.ParseLine("a,\"b,c\",\"d \"\"e\"\"\"");

            Assert.Equal(new[] { "a", "b,c", "d \"e\"" }, fields);
            // Escape is the reverse of ParseLine: it wraps the field in quotes and doubles each
            // inner quote.
            Assert.Equal("\"d \"\"e\"\"\"", CsvLite.Escape("d \"e\""));
        }

        [Fact]
        public void AWorksheetIsReadIntoATableAfterTheSkippedRows()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.File("parts.xlsx");
                using (var workbook = new XLWorkbook())
                {
                    IXLWorksheet sheet = workbook.AddWorksheet("Parts");
                    sheet.Cell("A1").Value = "Parts list";
                    sheet.Cell("A2").Value = "Part";
                    sheet.Cell("B2").Value = "Weight";
                    sheet.Cell("A3").Value = "Bolt";
                    sheet.Cell("B3").Value = 1.5;
                    sheet.Cell("A4").Value = "Nut";
                    // The formula evaluates to 1.5 × 2 = 3.0, which the reader returns as the
                    // cell's value at row index 1.
                    sheet.Cell("B4").FormulaA1 = "B3*2";
                    workbook.SaveAs(file);
                }

                // With one row skipped, the title in A1 is passed over and row 2 supplies the
                // column names, leaving Bolt and Nut as the two data rows.
                DataTable table = ExcelClientHelpers.GetDataTable(file, 1, true, "Parts", false, out string error);

                // On success the error comes back as an empty string; on failure, as at 273, the
                // table is null and the error names the sheet in quotes.
                Assert.Equal("", error);
                Assert.Equal("Weight", table.Columns[1].ColumnName);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal(3.0, table.Rows[1]["Weight"]);
            }
        }

        [Fact]
        public void AMissingWorksheetIsReported()
        {
            using (var folder = new TestFolder())
            {
                string file = folder.File("empty.xlsx");
                using (var workbook = new XLWorkbook())
                {
                    workbook.AddWorksheet("Parts");
                    workbook.SaveAs(file);
                }

                DataTable table = ExcelClientHelpers.GetDataTable(file, 0, true, "Missing", false, out string error);

                Assert.Null(table);
                Assert.Contains("'Missing'", error);
            }
        }
    }
}
