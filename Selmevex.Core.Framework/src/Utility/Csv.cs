/*
 * Loads a delimited text file through GemBox.Spreadsheet into a DataTable. ReadCsvFile maps the
 * delimiter enum to the library's CSV type and loads the first worksheet. It then trims blank rows
 * after the skipped lines and at the end, and normalises cell text with CleanupFieldData before
 * extracting the table. Exceptions do not escape ReadCsvFile: the message comes back through
 * errorMessage, and the caller gets the empty table created up front.
 */
using System;
using System.Data;
using GemBox.Spreadsheet;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    public static class Csv
    {
        public static DataTable ReadCsvFile(string filename, CsvDelimiter delimiter, bool firstRowContainsColumnNames, int numberOfLinesToSkip, bool removeExcelFormulaMarkup, out string errorMessage)
        {
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // A negative skip count is treated as zero, so the row indices used below stay
            // non-negative.
            if (numberOfLinesToSkip < 0)
            {
                numberOfLinesToSkip = 0;
            }

            var result = new DataTable(filename);
            // errorMessage stays null on success, so callers can test it to detect failure.
            errorMessage = null;

            try
            {
                CsvType csvType;
                switch (delimiter)
                {
                    case CsvDelimiter.Comma:
                        csvType = CsvType.CommaDelimited;
                        break;

                    case CsvDelimiter.Semicolon:
                        csvType = CsvType.SemicolonDelimited;
                        break;

                    case CsvDelimiter.Tab:
                        csvType = CsvType.TabDelimited;
                        break;

                    default:
                        // Any other enum value throws here and is reported through errorMessage by
                        // the catch below.
                        throw new ArgumentOutOfRangeException("delimiter", delimiter, null);
                }

                // With ParseNumbers off, cells keep their original text, such as leading zeros,
                // and quoted fields may span several lines.
                var workBook = ExcelFile.Load(filename, new CsvLoadOptions(csvType)
                {
                    AllowNewLineInQuotes = true,
                    HasQuotedValues = true,
                    ParseNumbers = false
                });

                var editableWorksheet = workBook.Worksheets.First();

                // The widest row's column count bounds every blank check, the cleanup pass and the
                // width of the extracted table.
                var numberOfFieldsPerRecord = editableWorksheet.CalculateMaxUsedColumns();

                // Remove all leading empty rows
                {
                    // Scans forward from the first unskipped row; the loop stops before lastRow,
                    // so the final row is left for the backward pass.
                    RemoveConsecutiveBlankRows(numberOfLinesToSkip, editableWorksheet.Rows.Count - 1, numberOfFieldsPerRecord, editableWorksheet, 1);
                }

                // Remove all trailing empty rows from the end of the worksheet going backwards
                {
                    // Walks from the last row toward row 0, removing trailing rows whose cells are
                    // all null.
                    RemoveConsecutiveBlankRows(editableWorksheet.Rows.Count - 1, 0, numberOfFieldsPerRecord, editableWorksheet, -1);
                }

                // Cleanup Fields
                {
                    CleanupFieldData(editableWorksheet, numberOfFieldsPerRecord, removeExcelFormulaMarkup);
                }

                // Example: if 3 rows remain and the skip is 5, this gives -2, so extraction falls
                // back to row 0 with one record.
                var numberOfRecords = editableWorksheet.Rows.Count - numberOfLinesToSkip;
                if (numberOfRecords < 0)
                {
                    numberOfLinesToSkip = 0;
                    numberOfRecords = 1;
                }

                // Get data from file.
                result = editableWorksheet.CreateDataTable(new CreateDataTableOptions(numberOfLinesToSkip, 0, numberOfRecords, numberOfFieldsPerRecord)
                {
                    ColumnHeaders = firstRowContainsColumnNames,
                    ExtractDataOptions = ExtractDataOptions.None,
                    Resolution = ColumnTypeResolution.AutoPreferStringIfMixedTypes,
                });
            }
            catch (Exception ex)
            {
                // The empty DataTable named after the file, created before the try, is returned
                // together with this message.
                errorMessage = ex.Message;
            }

            return result;
        }

        private static void RemoveConsecutiveBlankRows(int firstRow, int lastRow, int numberOfColumns,
            ExcelWorksheet worksheet, int direction)
        {
            var numberOfBlankRowsToRemove = 0;
            // direction is 1 or -1, and counting stops at the first row that has any non-null
            // cell.
            for (var row = firstRow; (direction == 1 && row < lastRow) || (direction == -1 && row > lastRow); row += direction)
            {
                var blankRow = true;
                for (var col = 0; (col < numberOfColumns) && blankRow; ++col)
                {
                    if (worksheet.Cells[row, col].Value != null)
                    {
                        blankRow = false;
                    }
                }
                if (!blankRow)
                {
                    break;
                }
                ++numberOfBlankRowsToRemove;
            }

            for (var i = 0; i < numberOfBlankRowsToRemove; ++i)
            {
                // Going forward, each removal shifts later rows up, so firstRow is removed
                // repeatedly; going backward, the rows before firstRow - i keep their indices.
                worksheet.Rows.Remove(direction == 1 ? firstRow : firstRow - i);
            }
        }

        private static void CleanupFieldData(ExcelWorksheet worksheet, int numberOfColumns, bool removeExcelFormulaMarkup)
        {
            for (var row = 0; row < worksheet.Rows.Count; ++row)
            {
                for (var col = 0; col < numberOfColumns; ++col)
                {
                    if (worksheet.Cells[row, col].Value is string fieldData)
                    {
                        // Empty strings become null, so the extracted table holds null rather than
                        // "".
                        if (fieldData == "")
                        {
                            worksheet.Cells[row, col].Value = null;
                        }
                        else if (removeExcelFormulaMarkup)
                        {
                            // Strips the ="..." text wrapper: ="00123" has length 8, and
                            // Substring(2, 5) yields 00123.
                            if (fieldData.StartsWith("=\"") && fieldData.EndsWith("\""))
                            {
                                worksheet.Cells[row, col].Value = fieldData.Substring(2, fieldData.Length - 3);
                            }
                        }
                    }
                }
            }
        }
    }
}
