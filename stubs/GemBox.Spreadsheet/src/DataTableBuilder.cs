// Stand-in for GemBox.Spreadsheet (commercial, not served on NuGet), written from the calls in
// 015 Utility/Csv.cs and Utility/ExcelClientHelpers.cs; the work is handed to ClosedXML.

using System;
using System.Data;
using System.Globalization;
using ClosedXML.Excel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Builds the DataTable of ExcelWorksheet.CreateDataTable. Empty cells become DBNull. Columns
    /// are named by the header row, or by their column letters ("A", "B", ...) without one or
    /// where a header is empty or repeated.
    /// </summary>
    internal static class DataTableBuilder
    {
        public static DataTable Build(IXLWorksheet worksheet, CreateDataTableOptions options)
        {
            if (options.StartRow < 0 || options.StartColumn < 0 || options.NumberOfRows < 0 || options.NumberOfColumns < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(options),
                    $"Cannot extract {options.NumberOfRows} rows and {options.NumberOfColumns} columns from row {options.StartRow}, column {options.StartColumn}.");
            }

            var headerRows = options.ColumnHeaders && options.NumberOfRows > 0 ? 1 : 0;
            var dataRowCount = options.NumberOfRows - headerRows;
            var firstDataRow = options.StartRow + headerRows;

            var values = new object[dataRowCount, options.NumberOfColumns];
            for (var row = 0; row < dataRowCount; row++)
            {
                for (var column = 0; column < options.NumberOfColumns; column++)
                {
                    values[row, column] = ExcelCell.ToObject(worksheet.Cell(firstDataRow + row + 1, options.StartColumn + column + 1).Value);
                }
            }

            var table = new DataTable();
            for (var column = 0; column < options.NumberOfColumns; column++)
            {
                var letter = XLHelper.GetColumnLetterFromNumber(options.StartColumn + column + 1);
                var name = headerRows == 1
                    ? Convert.ToString(ExcelCell.ToObject(worksheet.Cell(options.StartRow + 1, options.StartColumn + column + 1).Value), CultureInfo.InvariantCulture)
                    : null;
                if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                {
                    name = letter;
                }
                for (var n = 2; table.Columns.Contains(name); n++)
                {
                    name = letter + n.ToString(CultureInfo.InvariantCulture);
                }
                table.Columns.Add(name, ResolveType(values, column, options.Resolution));
            }

            for (var row = 0; row < dataRowCount; row++)
            {
                var dataRow = table.NewRow();
                for (var column = 0; column < options.NumberOfColumns; column++)
                {
                    var value = values[row, column];
                    dataRow[column] = value == null ? DBNull.Value : ConvertTo(value, table.Columns[column].DataType);
                }
                table.Rows.Add(dataRow);
            }

            return table;
        }

        private static Type ResolveType(object[,] values, int column, ColumnTypeResolution resolution)
        {
            Type type = null;
            for (var row = 0; row < values.GetLength(0); row++)
            {
                var value = values[row, column];
                if (value == null)
                {
                    continue;
                }
                if (type == null)
                {
                    type = value.GetType();
                }
                else if (value.GetType() != type)
                {
                    if (resolution == ColumnTypeResolution.AutoPreferStringIfMixedTypes || !CanConvert(value, type))
                    {
                        return typeof(string);
                    }
                }
            }
            return type ?? typeof(string);
        }

        private static bool CanConvert(object value, Type type)
        {
            try
            {
                ConvertTo(value, type);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return false;
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            return value.GetType() == type ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
